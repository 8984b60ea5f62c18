using System;
using System.IO;
using System.Collections.Generic;
using CalneVio.Services;

namespace CalneVio.DiagnosticsReport.Model
{
    /// <summary>
    /// One folder, one file-name pattern and a maximum age in minutes that together pick the logs
    /// to collect.
    /// </summary>
    public class LogFileSource
    {
        private DirectoryInfo _directoryPath;
        private string _filenamePattern;
        private int _maxAgeInMinutes;

        public LogFileSource(DirectoryInfo path, string pattern, int maxAge)
        {
            _directoryPath = path;
            _filenamePattern = pattern;
            _maxAgeInMinutes = maxAge;
        }

        public DirectoryInfo DirectoryPath { get { return _directoryPath; } }
        public string Pattern { get { return _filenamePattern; } }
        public int MaxAge { get { return _maxAgeInMinutes; } }

        public LogFileSource(string path, string pattern, int maxAge)
            : this(new DirectoryInfo(path), pattern, maxAge)
        { }

        /// <summary>
        /// Gets all files from the given directory matching the pattern and are in the maximum age time window
        /// </summary>
        /// <param name="nowTime">Current time, used to compute maximum age</param>
        /// <returns>Enumerator of all files found</returns>
        public IEnumerable<FileInfo> GetLogFiles(DateTime nowTime)
        {
            // Stays null when the folder cannot be listed, so the method then yields nothing.
            FileInfo[] files = null;
            try
            {
                // Search matching files in the target directory
                files = _directoryPath.GetFiles(_filenamePattern, SearchOption.TopDirectoryOnly);
            }
            catch (IOException)
            {
                // fail gracefully, source directory is invalid
            }
            catch (UnauthorizedAccessException)
            {
                // fail gracefully, source directory cannot be read
            }
            
            // IOException and denied access are caught; other errors from GetFiles reach
            // the caller. Because the method is an iterator, that happens when the caller starts
            // enumerating, not when it calls.
            if (files != null)
            {
                // Compute oldest time allowed for each file
                DateTime minTime = nowTime.AddMinutes(-_maxAgeInMinutes);

                // Enumerate through all files and check the last write time
                foreach (FileInfo file in files)
                {
                    // Check if file is in acceptable time frame, based on its last write time.
                    // If compare returns > 0 then the minimum time passes the file timestamp value, which
                    // means the file is older than allowed
                    if (DateTime.Compare(minTime, file.LastWriteTime) <= 0)
                    {
                        // Example: with a 60-minute maximum age at 14:00, a file last written at
                        // 13:00 is yielded and one written at 12:59 is not. Both sides are local
                        // time.
                        yield return file;
                    }
                }
            }
        }
    }
}
