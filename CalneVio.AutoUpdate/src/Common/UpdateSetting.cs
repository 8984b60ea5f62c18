/*
 * Downloads the files of one update into a per-GUID folder under the application data Updates
 * directory, and reports progress and completion through events. The caller builds an
 * UpdateDownload from an UpdateDwonloadInfo and calls DownloadUpdate. That method clears any
 * earlier folder, asks the server for each file's length to fill BytesTotal, and then starts a
 * chain: DownloadNextUpdateFile starts one asynchronous WebClient download, and
 * OnDownloadedUpdateFile advances _currentUpdateFile and starts the next. Progress across files is
 * kept in _downloadProgress, with _previousBytesDownloaded holding the bytes of the finished
 * files. Success, cancel, a failed file and a rejected path each end in
 * RaiseDownloadCompleteEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using CalneVio.Common.Constants;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Net;
using CalneVio.Common;
using CalneVio.Services.Native;

namespace CalneVio.AutoUpdate.Common
{
    /// <summary>
    /// Describes one update: its identity, text and files. UpdateTempFiles.CreateUpdateInfo writes
    /// it to the manifest and GetUpdateInfo reads it back, so the Downloaded flags carry over
    /// between runs.
    /// </summary>
    public class UpdateDwonloadInfo
    {
        // The list of files that need to update.
        public List<UpdateFileInfo> FileInfoList { get; set; }

        // The incremental version of the update installation.
        public String Version { get; set; }

        // The GUID of the update installation.
        public String GUID { get; set; }

        /// <summary>
        /// Read from the manifest's Dwonloaded element; only the exact text "true" sets it.
        /// </summary>
        public bool Downloaded { get; set; }

        public String Description { get; set; }
    }

    /// <summary>
    /// One file of an update; DownloadNextUpdateFile saves it as LocalName directly inside the GUID
    /// folder, and skips it when Downloaded is already true.
    /// </summary>
    public class UpdateFileInfo
    {
        // Folder within the location of where the file is to be output in the local machine.
        public String Folder;

        // The file name when saving the file to the local machine.
        public String LocalName;

        // The URI of where the file is to be retrieved from.
        public String RemotePath;

        /// <summary>
        /// Set to true once the download of this file has finished without error.
        /// </summary>
        public bool Downloaded;
    }

    /// <summary>
    /// The totals run across all files of the update, not per file; UpdateDownload keeps one copy
    /// and passes it by value to DownloadProgressChanged subscribers.
    /// </summary>
    public struct DownloadProgress
    {
        // Returns the number of bytes received from the server.
        public long BytesDownloaded { get; set; }

        // Returns the number of bytes that will be received.
        public long BytesTotal { get; set; }

        // Returns an estimated value of download time left (in seconds).
        public long SecondsRemaining { get; set; }

        // Returns the percentage downloaded (this will be 0 if the total size cannot be determined via the web server).
        public int Percentage { get; set; }
    }

    public struct DownloadCompleteArgs
    {
        /// <summary>
        /// True after a cancel, a failed file or a rejected path; false only when the last file has
        /// finished.
        /// </summary>
        public bool ErrorOccured;

        public DownloadCompleteArgs(bool errorOccured)
        {
            ErrorOccured = errorOccured;
        }
    }

    public delegate void DownloadCompleteDelegate(DownloadCompleteArgs args);

    public delegate void DownloadProgressDelegate(DownloadProgress progress);

    /// <summary>
    /// Signature of UpdateTempFiles.UpdateCheckAction, which runs when a watched marker file is
    /// created.
    /// </summary>
    public delegate void FileWatcherAction();

    public class UpdateDownload
    {
        /// <summary>
        /// Raised by ShowConnectionError for a connection failure while sizing or downloading a
        /// file; the sizing loop in DownloadUpdate keeps going after it.
        /// </summary>
        public event EventHandler ErrorDownloadingUpdate;

        /// <summary>
        /// Raised instead of ErrorDownloadingUpdate when the inner exception is an IOException and
        /// the bytes still to fetch exceed the free space.
        /// </summary>
        public event EventHandler ErrorDiskFull;

        public event DownloadCompleteDelegate DownloadComplete;

        public event DownloadProgressDelegate DownloadProgressChanged;

        private UpdateDwonloadInfo _updateInfo = null;

        /// <summary>
        /// Index into FileInfoList of the file being fetched; reaching Count means every file is
        /// done.
        /// </summary>
        private int _currentUpdateFile;

        /// <summary>
        /// Bytes of all finished files. Each file's BytesReceived starts again at zero, so it is
        /// added on top of this value.
        /// </summary>
        private long _previousBytesDownloaded;

        private Process _installProcess;
        private WebClient _webClient;
        private WebProxy _webProxy;
        private Stopwatch _downloadTime;

        private DownloadProgress _downloadProgress;

        /// <summary>
        /// While true, a completion that was not cancelled is stored in
        /// _asyncCompletedCapturedEvent instead of advancing to the next file.
        /// </summary>
        private bool _installationStalled;

        private AsyncCompletedEventArgs _asyncCompletedCapturedEvent;

        /// <summary>
        /// Used by GetFreeDiskSpace; given a drive name such as "C:", the first out value is the
        /// space available to the calling user.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
        out ulong lpFreeBytesAvailable,
        out ulong lpTotalNumberOfBytes,
        out ulong lpTotalNumberOfFreeBytes);

        public UpdateDownload(UpdateDwonloadInfo updateInfo)
        {
            // Runs first so the stopwatch and progress exist before any handler reads them.
            ResetFields();
            _updateInfo = updateInfo;
            _webClient = new WebClient();
            _webProxy = new WebProxy();
            // The proxy authenticates with the current user's credentials, and the size requests
            // in DownloadUpdate use it too.
            _webProxy.UseDefaultCredentials = true;
            _webClient.Proxy = _webProxy;
            // NoCacheNoStore makes every file come from the server instead of a local cache.
            _webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
        }

        /// <summary>
        /// Example: GUID "abc" gives "&lt;ApplicationData&gt;\Updates\abc\". The trailing backslash
        /// lets callers append a file name directly. A rooted GUID makes Path.Combine drop the
        /// earlier parts, which DownloadUpdate checks for.
        /// </summary>
        public static string UpdateFolderPath(UpdateDwonloadInfo updateInfo)
        {
            return Path.Combine(ConstantFolders.ApplicationData.OriginalPath, "Updates", updateInfo.GUID) + "\\";
        }

        /// <summary>
        /// Normalizes both paths and appends one separator to the base, so a sibling folder such as
        /// "Updates2" does not match "Updates". The comparison ignores case, and any error while
        /// resolving the paths counts as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception excp)
            {
                LogService.Logger.Error("Error resolving path: " + path, excp);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the verifier reports Success; any other result counts as invalid.
        /// </summary>
        public static bool VerifyFileSignature(string filename)
        {
            if (FileVerification.VerifyTorroraSignature(filename, true) != FileVerificationResult.Success)
            {
                // File's signature is not valid
                return false;
            }
            return true;
        }

        public void DownloadUpdate()
        {
            string updatesRoot = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, "Updates");
            // Rejects a GUID that resolves outside the Updates root, for example one containing
            // "..", before anything is deleted or written.
            if (!IsPathInsideFolder(updatesRoot, UpdateFolderPath(_updateInfo)))
            {
                LogService.Logger.Error("Update folder is outside the updates directory: " + _updateInfo.GUID);
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }

            //Clean out old files

            if (Directory.Exists(UpdateFolderPath(_updateInfo)))
            {
                // Flags are cleared before the delete, so every file is fetched again even if the
                // delete fails. When no folder exists the flags are kept, and
                // DownloadNextUpdateFile skips files already marked.
                foreach (UpdateFileInfo oldFileInfo in _updateInfo.FileInfoList)
                    oldFileInfo.Downloaded = false;
                try
                {
                    Directory.Delete(UpdateFolderPath(_updateInfo), true);
                }
                catch (Exception excp)
                {
                    LogService.Logger.Error("Error deleting directory", excp);
                }
            }

            foreach (UpdateFileInfo fileInfo in _updateInfo.FileInfoList)
            {
                try
                {
                    // Each file gets a full request whose response is closed unread, only to add
                    // its ContentLength to BytesTotal. A failure is reported, and the loop goes on
                    // with the next file.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(fileInfo.RemotePath));
                    request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Proxy = _webProxy;

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    _downloadProgress.BytesTotal += response.ContentLength;
                    response.Close();
                }
                catch (WebException ex)
                {
                    WebExceptionHandler(ex, UpdateDownloadType.GETTING_UPDATE_FILE_SIZE);
                }
                catch (Exception excp)
                {
                    LogService.Logger.Error("Error downloading update", excp);
                }
            }

            // The stopwatch starts only after sizing, so the rate in OnDownloadProgressChanged
            // counts download time only.
            _downloadTime.Reset();
            _downloadTime.Start();

            // These handlers are removed in RaiseDownloadCompleteEvent and on the success path of
            // OnDownloadedUpdateFile.
            _webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(OnDownloadedUpdateFile);
            _webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(OnDownloadProgressChanged);

            DownloadNextUpdateFile();
        }

        private ulong? GetFreeDiskSpace()
        {
            ulong FreeBytesAvailable;
            ulong TotalNumberOfBytes;
            ulong TotalNumberOfFreeBytes;

            // Takes the text before the first backslash: "C:\Users\x\Updates\abc\" gives "C:". A
            // path without a backslash makes IndexOf return -1 and Substring throw, which
            // IsDiskFull catches.
            string driveLetter = UpdateFolderPath(_updateInfo).Substring(0, UpdateFolderPath(_updateInfo).IndexOf("\\"));
            if (GetDiskFreeSpaceEx(driveLetter, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
                return FreeBytesAvailable;

            LogService.Logger.Error("Error getting free disk space: " + driveLetter);
            return null;

        }

        /// <summary>
        /// Only an inner exception whose type is exactly IOException leads to the disk check. Any
        /// other WebException with a non-Success status is treated as a connection error.
        /// </summary>
        public void WebExceptionHandler(WebException ex, UpdateDownloadType dlType)
        {
            LogService.Logger.Error("WebException: " + ex.Message);
            Exception inner = ex.InnerException;
            if (inner != null && inner.GetType().Equals(typeof(IOException)))
            {
                if (IsDiskFull())
                {
                    LogService.Logger.Error("Cannot continue downloading: the disk is full");
                    if (ErrorDiskFull != null)
                        ErrorDiskFull(this, new EventArgs());
                    return;
                }
                else
                {
                    ShowConnectionError(dlType);
                }
            }
            else
            {
                if (ex.Status != WebExceptionStatus.Success)
                    ShowConnectionError(dlType);
            }
        }

        private void ShowConnectionError(UpdateDownloadType dlType)
        {
            // Other download types fall through without raising an event.
            switch (dlType)
            {
                case UpdateDownloadType.DOWNLOADING_UPDATE:
                    LogService.Logger.Error("Connection error while downloading the update file");
                    if (ErrorDownloadingUpdate != null)
                        ErrorDownloadingUpdate(this, new EventArgs());
                    break;
                case UpdateDownloadType.GETTING_UPDATE_FILE_SIZE:
                    LogService.Logger.Error("Connection error while getting update file size");
                    if (ErrorDownloadingUpdate != null)
                        ErrorDownloadingUpdate(this, new EventArgs());
                    break;
            }
        }

        private bool IsDiskFull()
        {
            // Example: BytesTotal 500 MB, BytesDownloaded 100 MB and 300 MB free gives 400 > 300,
            // so the result is true. When GetFreeDiskSpace returns null the lifted comparison is
            // false, and any exception also gives false.
            ulong leftOverToDownload = (ulong)(_downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded);

            try
            {
                return leftOverToDownload > GetFreeDiskSpace();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Raises DownloadComplete with an error at once. Because that removes the completion
        /// handler, the cancelled completion that the WebClient raises later is not routed to
        /// OnDownloadedUpdateFile.
        /// </summary>
        public void CancelDownload()
        {
            LogService.Logger.Info("User cancelled download");

            _installationStalled = false;
            _webClient.CancelAsync();
            _asyncCompletedCapturedEvent = null;
            RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
        }

        /// <summary>
        /// DownloadNextUpdateFile also calls this with null arguments for a file already
        /// downloaded; a null e skips the cancel and error checks and counts as success.
        /// </summary>
        private void OnDownloadedUpdateFile(object sender, AsyncCompletedEventArgs e)
        {
            if (_installationStalled && e != null && !e.Cancelled)
            {
                _asyncCompletedCapturedEvent = e;
                return;
            }

            if (e != null && e.Cancelled)
            {
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }

            // Web errors are first sorted into the disk-full or connection events; after that, any
            // error ends the whole update.
            if (e != null && e.Error != null)
            {
                UpdateFileInfo fileInfo = _updateInfo.FileInfoList[_currentUpdateFile];
                if (e.Error.GetType().Equals(typeof(WebException)))
                {
                    WebExceptionHandler(e.Error as WebException, UpdateDownloadType.DOWNLOADING_UPDATE);
                }
                LogService.Logger.Info("Error occured downloading file: " + fileInfo.RemotePath, e.Error);
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }

            // Carries the finished bytes forward: 400 bytes done, plus 100 received on the next
            // file, reports 500.
            _previousBytesDownloaded = _downloadProgress.BytesDownloaded;

            _updateInfo.FileInfoList[_currentUpdateFile].Downloaded = true;

            // Advances first, then either finishes or starts the next file. Skipped files recurse,
            // one level per consecutive skipped file.
            if (++_currentUpdateFile >= _updateInfo.FileInfoList.Count)
            {
                _webClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(false));
                return;
            }

            DownloadNextUpdateFile();
        }

        private void OnDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Example: BytesTotal 1000, 400 bytes from earlier files and 100 received gives 500
            // and 50 percent. After 10 s the rate is 50 B/s, and the 500 bytes left give 10 s
            // remaining.
            _downloadProgress.BytesDownloaded = _previousBytesDownloaded + e.BytesReceived;
            _downloadProgress.Percentage = _downloadProgress.BytesTotal != 0 ? (int)(100 * _downloadProgress.BytesDownloaded / _downloadProgress.BytesTotal) : 0;

            long leftover = _downloadProgress.BytesTotal != 0 ? _downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded : 0;

            // Truncated to whole seconds, so within the first second the rate and the remaining
            // time both stay 0.
            long computedSeconds = (long)_downloadTime.Elapsed.TotalSeconds;
            long bytesPerSecond = computedSeconds != 0 ? _downloadProgress.BytesDownloaded / computedSeconds : 0;

            _downloadProgress.SecondsRemaining = bytesPerSecond != 0 ? leftover / bytesPerSecond : 0;

            if (DownloadProgressChanged != null)
                DownloadProgressChanged(_downloadProgress);

        }

        private void DownloadNextUpdateFile()
        {
            // An index past the end does nothing.
            if (_currentUpdateFile < _updateInfo.FileInfoList.Count)
            {
                UpdateFileInfo fileInfo = _updateInfo.FileInfoList[_currentUpdateFile];
                if (!fileInfo.Downloaded)
                {
                    LogService.Logger.Info("Downloading update file: " + fileInfo.RemotePath);
                    string folder = UpdateFolderPath(_updateInfo);
                    // Created again on each call because DownloadUpdate may have deleted it; an
                    // existing folder is left as it is.
                    Directory.CreateDirectory(folder);
                    try
                    {
                        string localPath = folder + fileInfo.LocalName;
                        // A LocalName such as "..\x.exe" resolves outside the folder and ends the
                        // update with an error.
                        if (!IsPathInsideFolder(folder, localPath))
                        {
                            LogService.Logger.Error("Update file path is outside the update folder: " + fileInfo.LocalName);
                            RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                            return;
                        }
                        // Returns at once; completion arrives in OnDownloadedUpdateFile and
                        // progress in OnDownloadProgressChanged.
                        _webClient.DownloadFileAsync(new Uri(fileInfo.RemotePath), localPath);
                    }
                    catch (Exception excp)
                    {
                        LogService.Logger.Error("Error downloading update file: " + fileInfo.RemotePath, excp);
                        RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                    }
                }
                else
                {
                    OnDownloadedUpdateFile(null, null);
                }
            }
        }

        /// <summary>
        /// Puts the counters and timing back to their starting values; only the constructor calls
        /// it.
        /// </summary>
        private void ResetFields()
        {
            _currentUpdateFile = 0;
            _previousBytesDownloaded = 0;
            
            _installProcess = new Process();
            _downloadTime = new Stopwatch();
            _downloadProgress = new DownloadProgress();
        }

        private void RaiseDownloadCompleteEvent(DownloadCompleteArgs args)
        {
            // Subscribers run before the handler is removed. Removing a new delegate instance
            // works because delegates compare by target and method.
            if (DownloadComplete != null)
                DownloadComplete(args);

            // We'll want to unsubscribe any handlers (mostly internal ones).
            _webClient.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(OnDownloadedUpdateFile);
        }
    }
}
