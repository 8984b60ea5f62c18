/*
 * Downloads a server file to a local path through a temporary file, optionally verifying its SHA-1
 * first, or returns a server file as a string. The folder-relative overloads need a root URL, set
 * through the constructor or DownloadRootUrl. Every call goes through one WebClient instance.
 */
using System;
using System.IO;
using System.Net;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Common
{
    public class WebFileDownloader
    {
        private readonly WebClient _webClient;
        private string _serverUrl;
        private readonly SecurityValidators _validators;

        public WebFileDownloader(string serverUrl, SecurityValidators validators)
        {
            _webClient = new WebClient();
            _serverUrl = serverUrl;
            _validators = validators;
        }

        public WebFileDownloader(SecurityValidators validators)
            : this(null, validators)
        {
        }

        public string DownloadRootUrl
        {
            get { return _serverUrl; }
            set { _serverUrl = value; }
        }

        /// <summary>
        /// For example, root "R", folder "/docs" and file "a.txt" give "R/docs/a.txt": the folder
        /// is appended with no separator, and the file follows a slash.
        /// </summary>
        public void DownloadAsFile(string filename, string serverFolder, IFilePath destination, string sha1Checksum)
        {
            if (_serverUrl == null)
                throw new InvalidOperationException("Root URL invalid");

            string url = GetFullFolderUrl(serverFolder);
            string fullUrl = string.Format("{0}/{1}", url, filename);

            DownloadAsFile(fullUrl, destination, sha1Checksum);
        }

        public void DownloadAsFile(string fullUrl, IFilePath destination, string sha1Checksum)
        {
            // GetTempFileName creates an empty file, so it is deleted first; otherwise the Exists
            // check after the download would pass even if nothing had been written.
            IFilePath tempFile = new FilePath(Path.GetTempFileName());
            try
            {
                //Remove Temp file in case of exception with webclient object
                if (tempFile.Exists)
                    tempFile.TryDelete();

                _webClient.DownloadFile(fullUrl, tempFile.ToString());

                if (!tempFile.Exists)
                    throw new WebException("Download failed");

                // The check is skipped when no checksum or no validators were given. A mismatch
                // throws FormatException before the destination is touched.
                if (sha1Checksum != null && _validators != null &&
                    !_validators.Sha1ChecksumIsValid(tempFile.ToString(), sha1Checksum))
                    throw new FormatException(string.Format("{0}\n\t{1}\n\t Failed SHA1Checksum", fullUrl, destination));

                // Overwrites an existing destination file.
                tempFile.CopyTo(destination, true);

                tempFile.TryDelete();
            }
            catch (Exception)
            {
                throw;
            }
        }


        public string DownloadAsString(string filename, string parentFolder)
        {
            if (_serverUrl == null)
                throw new InvalidOperationException("_serverUrl URL invalid");

            string subFolder = GetFullFolderUrl(parentFolder);
            var url = string.Format("{0}/{1}", subFolder, filename);

            try
            {
                return _webClient.DownloadString(url);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Plain concatenation: the caller must supply any slash between the root and the folder.
        /// </summary>
        public string GetFullFolderUrl(string serverSubFolder)
        {
            return string.Format("{0}{1}", _serverUrl, serverSubFolder);
        }

        public void CancelAsync()
        {
            _webClient.CancelAsync();
        }
    }
}
