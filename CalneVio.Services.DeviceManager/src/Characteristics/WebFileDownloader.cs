/*
 * Downloads files from a web server whose root URL is set at construction or later through
 * DownloadRootUrl, and both download methods refuse to run while that root is null. Request URLs
 * are built by appending the folder directly to the root, then "/" and the file name. A file
 * download first lands in a temporary file, is optionally checked against a SHA1 checksum, and is
 * then copied over the destination. A string download returns the response body, and failures from
 * either method are logged and rethrown.
 */
using System;
using System.IO;
using System.Net;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    public class WebFileDownloader
    {
        private readonly WebClient _webClient;
        /// <summary>
        /// Not readonly because DownloadRootUrl can replace it after construction; null means no
        /// root has been configured yet.
        /// </summary>
        private string _serverUrl;
        private readonly SecurityValidators _validators;

        public WebFileDownloader(string serverUrl, SecurityValidators validators)
        {
            _webClient = new WebClient();
            _serverUrl = serverUrl;
            _validators = validators;
        }

        public WebFileDownloader(SecurityValidators validators) : this(null, validators)
        {
        }

        public string DownloadRootUrl
        {
            get { return _serverUrl; }
            set { _serverUrl = value; }
        }

        public void DownloadAsFile(string filename, string serverFolder, IFilePath destination, string sha1Checksum)
        {
            if (_serverUrl == null)
            {
                throw new InvalidOperationException("Root URL invalid");
            }

            // Example: root "base", folder "/fw" and file "a.bin" give "base/fw/a.bin"; the folder
            // must carry its own leading separator.
            var filepath = string.Format("{0}/{1}", GetFullFolderUrl(serverFolder), filename);

            // Path.GetTempFileName creates an empty file, so the Exists branch below normally
            // deletes it before the download writes it again.
            IFilePath tempDownloadFile = new FilePath(Path.GetTempFileName());
            try
            {
                if (tempDownloadFile.Exists)
                {
                    //if target file already exists, then we can delete it and replace with new download
                    tempDownloadFile.TryDelete();
                }
                _webClient.DownloadFile(filepath, tempDownloadFile.ToString());
                if (!tempDownloadFile.Exists)
                {
                    throw new WebException("Download failed");
                }

                // A null checksum skips verification; a mismatch throws before CopyTo, so the
                // destination keeps its previous contents.
                if (sha1Checksum != null && !_validators.Sha1ChecksumIsValid(tempDownloadFile.ToString(), sha1Checksum))
                {
                    LogService.Logger.WarnFormat("{0}\n\t{1}\n\t Failed SHA1Checksum", filename, destination);
                    throw new FormatException();
                }
                // CopyTo will overwrite destination if it exists already
                tempDownloadFile.CopyTo(destination, true);

                tempDownloadFile.TryDelete();
            }
            catch (Exception e)
            {
                LogService.Logger.Warn("WebFileDownloader.DownloadAsFile: ", e);
                LogService.Logger.WarnFormat("Could not download {0} from {1}", filename, filepath);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Download from the server as a string.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="parentFolder"></param>
        /// <returns></returns>
        public string DownloadAsString(string filename, string parentFolder)
        {
            if (_serverUrl == null)
            {
                throw new InvalidOperationException("_serverUrl URL invalid");
            }

            var filepath = string.Format("{0}/{1}", GetFullFolderUrl(parentFolder), filename);
            try
            {
                return _webClient.DownloadString(filepath);

            }
            catch (Exception e)
            {
                LogService.Logger.Warn("WebFileDownloader.DownloadAsString", e);
                LogService.Logger.WarnFormat("Could not download {0}", filepath);
                throw;
            }
        }

        internal string GetFullFolderUrl(string serverSubFolder)
        {
            // No separator is inserted here, so a null or empty folder yields just the root.
            return string.Format("{0}{1}", _serverUrl, serverSubFolder);
        }
    }
}
