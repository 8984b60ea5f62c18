/*
 * Finds files in one directory, top level only, that match a name pattern and were last written at
 * least a given number of days before a reference time. App.CleanLogs deletes what it yields; a
 * missing or unreadable directory yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalneVio.Shell
{
	public class LogFileSource
	{
		private readonly DirectoryInfo _directoryPath;
		private readonly String _filenamePattern;
		private readonly int _maxAgeInDays;

		public LogFileSource(DirectoryInfo path, String pattern, int maxAge)
		{
			_directoryPath = path;
			_filenamePattern = pattern;
			_maxAgeInDays = maxAge;
		}

		public LogFileSource(String path, String pattern, int maxAge)
			: this(new DirectoryInfo(path), pattern, maxAge)
		{
		}

		public IEnumerable<FileInfo> GetLogFiles(DateTime nowTime)
		{
			FileInfo[] files = null;
			try
			{
				_directoryPath.Refresh();
				if (!_directoryPath.Exists)
				{
					yield break;
				}
				files = _directoryPath.GetFiles(_filenamePattern, SearchOption.TopDirectoryOnly);
			}
			catch (Exception)
			{
			}

			if (files == null)
			{
				yield break;
			}

			// With now on day 10 and a max age of 7, oldestValid is day 3; a file written on day 2
			// is yielded and one written on day 4 is skipped.
			DateTime oldestValid = nowTime.AddDays(-_maxAgeInDays);
			foreach (FileInfo fileInfo in files)
			{
				if (DateTime.Compare(oldestValid, fileInfo.LastWriteTime) < 0)
				{
					continue;
				}
				yield return fileInfo;
			}
		}
	}
}
