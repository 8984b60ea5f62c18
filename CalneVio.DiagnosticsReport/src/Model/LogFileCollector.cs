using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Packaging;

namespace CalneVio.DiagnosticsReport.Model
{
    /// <summary>
    /// Builds one flat archive from log folders and extra files; every file lands at the archive
    /// root under its own name.
    /// </summary>
    public class LogFileCollector
    {
        // Buffer size for copying files to package stream
        private const long BUFFER_SIZE = 8192;

        /// <summary>
        /// Collects all files from the sources and zips them into an archive
        /// </summary>
        /// <param name="sources">The sources used to build the archive</param>
        /// <param name="extrafiles">Extra files which are compressed into the archive</param>
        /// <param name="zipFilePath">Path to the archive file</param>
        public static void CollectLogFiles(IEnumerable<LogFileSource> sources, IEnumerable<FileInfo> extrafiles, string zipFilePath)
        {
            // FileMode.Create replaces any archive already at this path, so each run starts from
            // an empty package.
            using (Package packagefile = Package.Open(zipFilePath, FileMode.Create))
            {
                // Add extra files from files
                foreach (FileInfo fileinfo in extrafiles)
                {
                    // Extra files go in first, so a source log with the same name later replaces
                    // them in the archive.
                    AddFileToZipPackage(packagefile, fileinfo);
                }

                // Add files from sources
                foreach (LogFileSource source in sources)
                {
                    // The age window is measured from the moment each source is read, not from one
                    // shared start time.
                    foreach (FileInfo fileinfo in source.GetLogFiles(DateTime.Now))
                    {
                        AddFileToZipPackage(packagefile, fileinfo);
                    }
                }

                // Close the archive
                packagefile.Close();
            }
        }

        /// <summary>
        /// Adds the given file to the archive package
        /// </summary>
        /// <param name="zippkg">The package file</param>
        /// <param name="fileinfo">The file to copy to the package</param>
        private static void AddFileToZipPackage(Package zippkg, FileInfo fileinfo)
        {
            // To make it convenient, move the actual files to the root of the zip container instead of keeping the directory tree from
            // the source files
            string relativePath = ".\\" + fileinfo.Name;

            // Construct the new package uri to add to the package
            Uri packageUri = PackUriHelper.CreatePartUri(new Uri(relativePath, UriKind.Relative));

            // Delete uri if it exists (cannot overwrite)
            if (zippkg.PartExists(packageUri))
            {
                // Parts cannot be overwritten, so when two folders hold files with the same name,
                // the one added last wins.
                zippkg.DeletePart(packageUri);
            }

            // Create the destination part
            PackagePart destpart = zippkg.CreatePart(packageUri, "", CompressionOption.Normal);
            // A file that cannot be read still leaves its part in the archive, holding the
            // exception text instead of the log.
            try
            {
                // Copy the file stream to the stream in the package part (with compression)
                using (FileStream inputStream = new FileStream(fileinfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The file is opened with FileShare.ReadWrite so logs still held open by a
                    // running writer can be copied.
                    using (Stream outputStream = destpart.GetStream())
                    {
                        CopyStream(inputStream, outputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // The part may already hold bytes copied before the failure; the error text is
                // written into the same part stream.
                using (Stream deststream = destpart.GetStream())
                {
                    WriteErrorToStream(deststream, ex);
                }
            }
        }


        /// <summary>
        /// Log exception to destination stream
        /// </summary>
        /// <param name="dest">The destination stream to log to</param>
        /// <param name="ex">The exception to log</param>
        private static void WriteErrorToStream(Stream dest, Exception ex)
        {
            // ASCII encoding turns any non-ASCII characters in the message into '?'.
            string error = string.Format("** Exception while collecting file: {0}", ex.ToString());
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // Write failures are swallowed so one bad file never stops the rest of the archive.
            try
            {
                byte[] buffer = encoding.GetBytes(error.ToCharArray());
                dest.Write(buffer, 0, buffer.Length);

            }
            catch (Exception)
            {
                // fail silently
            }
        }

        /// <summary>
        /// Copy a file stream to a destination stream
        /// </summary>
        /// <param name="inputStream">The source file stream to copy from</param>
        /// <param name="outputStream">The destination stream to copy to</param>
        private static void CopyStream(FileStream inputStream, Stream outputStream)
        {
            // The buffer is the file length, capped at 8192; a 3000-byte file gets a 3000-byte
            // buffer. For an empty file it is zero bytes and Read returns 0 at once, so the part
            // stays empty.
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;

            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            long bytesWritten = 0;

            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
                // This counter grows by the buffer size, not the bytes read, and is never read
                // afterwards.
                bytesWritten += bufferSize;
            }
        }

    }
}
