/*
 * Checks a remote update XML for a newer release, downloads the listed files one after another
 * through one shared WebClient, then runs each file's execute entries in order as a process, an
 * MSI install or an MSP patch, reporting each stage through events. CheckForUpdates leads to
 * OnDownloadedUpdateXml, which raises UpdateAvailable or UpdateNotAvailable. DownloadUpdate chains
 * DownloadNextUpdateFile and OnDownloadedUpdateFile until DownloadComplete. InstallUpdate chains
 * InstallNextUpdateFile, OnProcessExited and OnInstalledUpdateFile until InstallComplete. Shared
 * state includes the two indexes, _updateInfo and whichever handler is attached to
 * DownloadFileCompleted. That handler decides what a finished download means.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Windows;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;
using Microsoft.Win32;
using CalneVio.AutoUpdate.Utilities;

namespace CalneVio.AutoUpdate.Model
{

    /// <summary>
    /// Holds one update session at a time. Results arrive only through the events below, so
    /// listeners must be attached before the asynchronous calls start, and ResetFields clears the
    /// counters and progress between sessions.
    /// </summary>
    public class AutoUpdateModel
    {
        #region Member variables
        /// <summary>
        /// Index into _updateInfo._ListInfo shared by both passes: the download pass advances it
        /// per finished file and leaves it equal to the file count, so InstallUpdate sets it back
        /// to 0.
        /// </summary>
        private int _currentUpdateFile;
        /// <summary>
        /// Index into the current file's _ListExeAttr; OnInstalledUpdateFile wraps it to 0 when it
        /// passes the last entry and moves _currentUpdateFile on.
        /// </summary>
        private int _currentExecuteElement;
        /// <summary>
        /// Bytes from files already finished; WebClient's BytesReceived starts again at zero for
        /// each file, so progress adds this base to it.
        /// </summary>
        private long _previousBytesDownloaded;
        private string _updateXmlRemotePath;
        private string _updateXmlLocalPath;
        private string _version;
        private string _language;
        /// <summary>
        /// Parses the local update XML into a list of _UpdateInfo; every caller here uses only the
        /// first entry of that list.
        /// </summary>
        private UpgradeXMLParser _upgradeXMLParser;
        /// <summary>
        /// The update being handled; UpdateFolderPath builds its path from this GUID, so that path
        /// only means something after a parse has filled it in.
        /// </summary>
        private UpgradeXMLParser._UpdateInfo _updateInfo;
        /// <summary>
        /// Replaced on each process launch; OnProcessExited and CancelInstall act on the latest
        /// one.
        /// </summary>
        private Process _installProcess;
        private WebClient _webClient;
        private WebProxy _webProxy;
        /// <summary>
        /// Restarted in DownloadUpdate just before the first file, so the rate in
        /// OnDownloadProgressChanged covers only file transfers and not the size requests.
        /// </summary>
        private Stopwatch _downloadTime;
        /// <summary>
        /// BytesTotal is summed in DownloadUpdate from each file's ContentLength before any
        /// transfer; BytesDownloaded is rebuilt on every progress event.
        /// </summary>
        private DownloadProgress _downloadProgress;
        private MsiWrapper _msiWrapper;
        private AutoUpdater _autoUpdater;

        /// <summary>
        /// When set, completed downloads are held until the install is reinstated
        /// </summary>
        private bool _installationStalled;

        /// <summary>
        /// Used to hold onto downloaded event for AutoUpdateWPF to complete processsing when it becomes enabled again
        /// </summary>
        private AsyncCompletedEventArgs _asyncCompletedCapturedEvent;

        /// <summary>
        /// Used to override the default app data path for the update application.
        /// </summary>
        private string _userAppDataPath;
        #endregion // Member variables

        #region Events
        // Event declarations for events triggered in the class
        public event UpdateAvailableDelegate UpdateAvailable;
        public event EventHandler UpdateNotAvailable;
        public event EventHandler ErrorGettingUpdate;
        public event EventHandler ErrorDownloadingUpdate;
        public event EventHandler ErrorInstallerRunning;
        public event EventHandler ErrorAnotherVersionInstalled;
        public event EventHandler ErrorDiskFull;
        public event EventHandler GetUpdateFiles;
        public event EventHandler StartInstall;
        public event DownloadCompleteDelegate DownloadComplete;
        public event InstallCompleteDelegate InstallComplete;
        public event DownloadProgressDelegate DownloadProgressChanged;
        public event InstallProgressDelegate InstallProgressChanged;
        #endregion // Events

        #region DLL Imports
        /// <summary>
        /// Win32 call used by GetFreeDiskSpace; it returns false on failure and, with SetLastError,
        /// leaves the error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(
            string lpDirectoryName,
            out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes,
            out ulong lpTotalNumberOfFreeBytes);
        #endregion // DLL Imports

        #region Constructor(s)
        /// <summary>
        /// Builds the web client, MSI wrapper and parser once; they live as long as the model and
        /// are reused by every check, download and install.
        /// </summary>
        public AutoUpdateModel(AutoUpdater autoUpdater, string userAppDataPath)
        {
            // Runs first so the counters, progress object and placeholder process exist before any
            // other member is touched.
            ResetFields();
            // A null path keeps the default application data location; ResetFields does not touch
            // this field, so the override lasts for the model's lifetime.
            if (userAppDataPath != null) this._userAppDataPath = userAppDataPath;
            _autoUpdater = autoUpdater;
            _webClient = new WebClient();
            _webProxy = new WebProxy();
            // The proxy passes the logged-on user's credentials, and the same proxy object is
            // reused for the size requests in DownloadUpdate.
            _webProxy.UseDefaultCredentials = true;
            _webClient.Proxy = _webProxy;
            // NoCacheNoStore makes each check fetch the server's current XML instead of a cached
            // copy.
            _webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            
            _msiWrapper = new MsiWrapper();
            _msiWrapper.SetInternalUI();
            // MSI progress comes from the wrapper and is passed on to InstallProgressChanged by
            // OnInstallProgressChanged.
            _msiWrapper.InstallProgressChanged += OnInstallProgressChanged;
            _upgradeXMLParser = new UpgradeXMLParser();
            // The parser reports its own messages through this event, and they go into the same
            // log as this class's messages.
            _upgradeXMLParser.LogLineAvailable += logLine => Logger.Log.Info(logLine);

            // The XML path is fixed here, while the update folder path is worked out later from
            // the parsed GUID.
            if (userAppDataPath != null)
                _updateXmlLocalPath = userAppDataPath + @"\Update.xml";
            else
                _updateXmlLocalPath = ((IFullPath)ConstantFolders.ApplicationData.Combine<IFilePath>(new[] { "Update.xml" })).OriginalPath;

            // LCID as a decimal string, for example 1033 for English (United States); the parser
            // receives it to decide LanguageMatched.
            _language =  System.Threading.Thread.CurrentThread.CurrentCulture.LCID.ToString();
            
            // English should be the default when the language is null
            if (string.IsNullOrEmpty(_language) == true)
                _language = "1033";
        }
        #endregion // Constructor(s)

        #region Private methods
        /// <summary>
        /// Writes the flag under LocalMachine, which normally needs administrator rights; any
        /// failure is only logged. CloseLater sets it to true and ContinuePendingInstall clears it.
        /// A bool passed to SetValue is stored as its string form.
        /// </summary>
        private void SetInProgressRegistryValue(bool val)
        {
            
            RegistryKey key = Registry.LocalMachine;
            try
            {
                key = key.CreateSubKey("Software\\Research In Motion\\DesktopAutoUpdate");
                key.SetValue("UpdateInProgress", val);

                Logger.Log.InfoFormat("Set update in progress registry value to {0}", val);
            }
            catch (Exception)
            {
                Logger.Log.Error("Could not change Registry value for update in progress.");
            }
        }

        /// <summary>
        /// Returns the bytes free for the calling user on the update folder's drive, or null when
        /// the API call fails.
        /// </summary>
        private ulong? GetFreeDiskSpace()
        {

            // Find the drive letter from the UpdateFolderPath
            string driveLetter = UpdateFolderPath().Substring(0, UpdateFolderPath().IndexOf("\\"));

            // The drive is the text before the first backslash of the folder path, so
            // "C:\Data\Updates\{guid}\" gives "C:". A path with no backslash makes Substring
            // throw; IsDiskFull catches that.
            ulong freeBytesAvailable;
            ulong totalNumberOfBytes;
            ulong totalNumberOfFreeBytes;

            // freeBytesAvailable honours per-user disk quotas, so it can be smaller than
            // totalNumberOfFreeBytes.
            if (GetDiskFreeSpaceEx(driveLetter, out freeBytesAvailable, 
                out totalNumberOfBytes, out totalNumberOfFreeBytes))
                return freeBytesAvailable;
            else
            {
                Logger.Log.Error("Error getting free disk space: " + driveLetter);
                return null;
            }
        }

        /// <summary>
        /// Sorts a failed transfer. An inner exception whose type is exactly IOException means a
        /// local write problem, so the free space is checked. IOException subclasses do not match
        /// this test. Any other failure with a status other than Success is treated as a connection
        /// error. A WebException that fits neither case is only logged.
        /// </summary>
        public void WebExceptionHandler(WebException e, UpdateDownloadType dlType)
        {
            Logger.Log.Error("WebException: " + e.Message);

            var innerException = e.InnerException;
            
            if (innerException != null && innerException.GetType().Equals(typeof(IOException)))
            {
                if (IsDiskFull())
                {
                    Logger.Log.Error("Cannot continue downloading: the disk is full");

                    if (ErrorDiskFull != null)
                        ErrorDiskFull(this, new EventArgs());
                }
                else
                {
                    ShowConnectionError(dlType);
                }
            
            }
            else if(e.Status != WebExceptionStatus.Success)
            {
                // Any non-success status, such as a timeout, name resolution failure or protocol
                // error, is reported as a connection error for the stage given in dlType.
                ShowConnectionError(dlType);
            }
        }

        /// <summary>
        /// Maps the stage where the failure happened to the error event the UI listens for; stages
        /// with no case here raise nothing.
        /// </summary>
        private void ShowConnectionError(UpdateDownloadType dlType)
        {
            switch (dlType)
            {
                case UpdateDownloadType.DOWNLOADING_UPDATE:
                    Logger.Log.Error("Connection error while downloading the update file");

                    if (ErrorDownloadingUpdate != null)
                        ErrorDownloadingUpdate(this, new EventArgs());
                    break;

                case UpdateDownloadType.GETTING_UPDATE_XML:
                    Logger.Log.Error("Connection error while downloading the update XML");

                    if (ErrorGettingUpdate != null)
                    {
                        // Detaches the XML handler before raising the error, but only when someone
                        // listens, so a later file download does not get parsed as update XML.
                        _webClient.DownloadFileCompleted -= OnDownloadedUpdateXml;
                        ErrorGettingUpdate(this, new EventArgs());
                    }
                    break;

                case UpdateDownloadType.GETTING_UPDATE_FILE_SIZE:
                    Logger.Log.Error("Connection error while getting update file size");

                    if (ErrorDownloadingUpdate != null)
                        ErrorDownloadingUpdate(this, new EventArgs());
                    break;
            }
        }
        /// <summary>
        /// Compares the bytes still to come with the free space. For example, a total of 50,000,000
        /// with 20,000,000 downloaded needs 30,000,000 free.
        /// </summary>
        private bool IsDiskFull()
        {
            ulong remainingBytes =
                (ulong)(_downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded);

            bool diskFull = false;

            try
            {
                // When GetFreeDiskSpace returns null, the lifted comparison gives false, and any
                // exception is swallowed below, so an unknown free space counts as not full.
                diskFull = remainingBytes > GetFreeDiskSpace();
            }
            catch { }

            return diskFull;
        }

        /// <summary>
        /// Starts one file; the completion handler calls this again for the next file, so at most
        /// one transfer runs at a time. It does nothing once the index passes the last file.
        /// </summary>
        private void DownloadNextUpdateFile()
        {
            if (_currentUpdateFile < _updateInfo._ListInfo.Count)
            {
  
                UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];

                if (fileInfo.Downloaded == false)
                {
                    Logger.Log.Info("Downloading update file: " + fileInfo.RemotePath);

                    // if the directory doesn't exists then create it if needed
                    string updateFolderPath = UpdateFolderPath();
                    
                    // The file is marked as started before the transfer; if the chain reaches it
                    // again, the else branch below skips the transfer instead of downloading
                    // again.
                    fileInfo.Downloaded = true;
                    Directory.CreateDirectory(updateFolderPath);
                    try
                    {
                        // The folder path always ends with a backslash, so appending LocalName
                        // gives the full target file path.
                        _webClient.DownloadFileAsync(new Uri(fileInfo.RemotePath),
                            updateFolderPath + fileInfo.LocalName);
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("Error downloading update file: " + fileInfo.RemotePath, e);

                        // Only errors thrown while starting the transfer land here, for example a
                        // malformed RemotePath; they end the download with the error flag set.
                        RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                    }
                    
                }
                else
                {
                    // Sends a synthetic successful completion through the normal handler, so the
                    // index advances exactly as for a real download; while stalled, this event is
                    // also held.
                    OnDownloadedUpdateFile(null, new AsyncCompletedEventArgs(null, false, null));
                }
            }
        }

        /// <summary>
        /// Runs the execute entry at the current indexes. Processes finish later through
        /// OnProcessExited, while MSI and MSP entries finish inside this call. With either index
        /// out of range it does nothing and raises no event.
        /// </summary>
        private void InstallNextUpdateFile()
        {
            if (_currentUpdateFile < _updateInfo._ListInfo.Count &&
                _currentExecuteElement < _updateInfo._ListInfo[_currentUpdateFile]._ListExeAttr.Count)
            {
                UpgradeXMLParser._FileInfo fileInfo = _updateInfo._ListInfo[_currentUpdateFile];
                UpgradeXMLParser._ExecuteAttr executeAttr = fileInfo._ListExeAttr[_currentExecuteElement];

                if (executeAttr.Install)
                {
                    string updateFolderPath = UpdateFolderPath();
                    // A non-empty Path overrides the file's LocalName, and either one is taken
                    // relative to the update folder, for example "...\{guid}\" plus "setup.exe".
                    updateFolderPath += (executeAttr.Path != "") ? executeAttr.Path : fileInfo.LocalName;

                    // Process entries run asynchronously, and the chain continues only when the
                    // Exited event fires.
                    if (executeAttr.UpdateType == UpgradeXMLParser._UpdateType.Process)
                    {
                        Logger.Log.Info("Starting process " + updateFolderPath + " " + executeAttr.Params);
                        
                        try
                        {
                            _installProcess = new Process();
                            _installProcess.StartInfo.FileName = updateFolderPath;
                            _installProcess.StartInfo.Arguments = executeAttr.Params;
                            _installProcess.StartInfo.WorkingDirectory = UpdateFolderPath();
                            // Without EnableRaisingEvents the Exited event never fires, and the
                            // install chain would stop after this process.
                            _installProcess.EnableRaisingEvents = true;
                            _installProcess.Exited += OnProcessExited;
                            _installProcess.Start();
                        }
                        catch (Exception e)
                        {
                            Logger.Log.Error("Error starting process: " + updateFolderPath + " " + executeAttr.Params, e);

                            // A process that cannot be started ends the whole install with the
                            // error flag set; the entries after it are not run.
                            if (InstallComplete != null)
                                InstallComplete(new InstallCompleteArgs(true));
                        }
                    }
                    else
                    {
                        // MSI and MSP entries block until Windows Installer returns a result code,
                        // and that code decides whether the chain continues.
                        uint msiError = 0;


                        // Each update GUID gets its own log file in the temp folder, so installs
                        // of different updates don't share a log.
                        _msiWrapper.EnableLogging(System.IO.Path.GetTempPath() + "BB_Desktop_" + _updateInfo.GUID + ".log");



                        // Any type that is neither Process nor Msi is applied as a patch.
                        if (executeAttr.UpdateType == UpgradeXMLParser._UpdateType.Msi)
                        {
                            Logger.Log.Info("Starting MSI installation " + updateFolderPath + " " + executeAttr.Params);
                            msiError = _msiWrapper.InstallProduct(updateFolderPath, executeAttr.Params);
                        }
                        else
                        {
                            Logger.Log.Info("Starting MSP installation " + updateFolderPath + " " + executeAttr.Params);
                            msiError = _msiWrapper.ApplyPatch(updateFolderPath, executeAttr.Params);
                        }

                        // A reboot-required result counts as success, and the chain goes on to the
                        // next entry.
                        if (msiError == MsiWrapper.ERROR_SUCCESS_REBOOT_REQUIRED)
                        {
                            Logger.Log.Info("Installation completed - Windows installer indicated that a reboot is required");
                        }
                        else if (msiError != MsiWrapper.ERROR_SUCCESS)
                        {
                            Logger.Log.Info("Installation failed - MSI " + updateFolderPath + " returned " + msiError);

                            // Codes 1618 and 1638 raise only their own events and not
                            // InstallComplete, so the listeners of those events must end the
                            // session themselves.
                            switch (msiError)
                            {
                                case 1618: // another installation is already in progress
                                    if (ErrorInstallerRunning != null)
                                        ErrorInstallerRunning(this, new EventArgs());
                                    break;
                                case 1638: // another version of the product is already installed
                                    if (ErrorAnotherVersionInstalled != null)
                                        ErrorAnotherVersionInstalled(this, new EventArgs());
                                    break;
                                case 1625: // installation prohibited by system policy
                                    Logger.Log.Error("Cannot install because of the security policy");
                                    
                                    if (InstallComplete != null)
                                        InstallComplete(new InstallCompleteArgs(true));
                                    break;
                                default:
                                    if (InstallComplete != null)
                                        InstallComplete(new InstallCompleteArgs(true));
                                    break;
                            }

                            // Stops the chain at the failed entry; the entries after it are not
                            // attempted.
                            return;
                        }
                        else
                        {
                            Logger.Log.Info("Installation completed - MSI " + updateFolderPath);
                        }
                        
                        OnInstalledUpdateFile();
                    }
                }
                else
                {
                    // Entries with Install set to false are not run, but they still advance the
                    // indexes.
                    OnInstalledUpdateFile();
                }
            }
        }

        /// <summary>
        /// Builds "&lt;base&gt;\Updates\&lt;GUID&gt;\" from either the override path or the
        /// application data folder, for example "D:\Data\Updates\{GUID}\". The trailing backslash
        /// lets callers append file names directly.
        /// </summary>
        private string UpdateFolderPath()
        {
            if (_userAppDataPath != null)
                return _userAppDataPath + @"\Updates\" + _updateInfo.GUID + @"\";
            return ((IFullPath)ConstantFolders.ApplicationData.Combine<IFolderPath>(new[] { "Updates",
                _updateInfo.GUID })).OriginalPath + @"\";
        }

        /// <summary>
        /// Starts a fresh session. It does not detach web client handlers or clear the stall flag
        /// and the held event, so those survive across checks.
        /// </summary>
        private void ResetFields()
        {
            _currentExecuteElement = 0;
            _currentUpdateFile = 0;
            _previousBytesDownloaded = 0;
            // A Process that is never started acts as a placeholder; CancelInstall relies on
            // HasExited throwing for it.
            _installProcess = new Process();
            _downloadTime = new Stopwatch();
            _downloadProgress = new DownloadProgress();
            _updateInfo = new UpgradeXMLParser._UpdateInfo();
        }

        /// <summary>
        /// Raises DownloadComplete and then detaches the file handler, so a later XML download goes
        /// only to OnDownloadedUpdateXml; DownloadUpdate attaches it again.
        /// </summary>
        private void RaiseDownloadCompleteEvent(DownloadCompleteArgs args)
        {
            if (DownloadComplete != null)
                DownloadComplete(args);

            _webClient.DownloadFileCompleted -= OnDownloadedUpdateFile;
        }
        #endregion // Private methods

        #region Public methods
        /// <summary>
        /// Check for updates to the application, event handlers must already be registered
        /// </summary>
        public void CheckForUpdates()
        {
            // Clears indexes and progress, but the handlers already attached to the web client
            // stay.
            ResetFields();
            _autoUpdater.UpdateLastCheckedTime();
            RegistryKey rootKey = Registry.LocalMachine;
            // The registry supplies the XML address and the current version; the version is passed
            // to the parser with the downloaded XML.
            rootKey = rootKey.OpenSubKey("Software\\Research In Motion\\DesktopAutoUpdate");
            if (rootKey != null)
            {
                _updateXmlRemotePath = rootKey.GetValue("UpdateXMLURL").ToString();
                _version = rootKey.GetValue("Version").ToString();
            }
            else
            {
                // Built-in address and version used when the registry key does not exist.
                _updateXmlRemotePath = "http://update-host.example/AutoUpdate60.xml";
                _version = "6.0.0.1";
                Logger.Log.Info("Using default XML remote path and version. ");
            }
            Logger.Log.InfoFormat("The XML remote path is: {0}. The version is: {1}",
                _updateXmlRemotePath, _version);
            // Removing before adding keeps exactly one subscription, however often a check is
            // repeated.
            _webClient.DownloadFileCompleted -= OnDownloadedUpdateXml;
            _webClient.DownloadFileCompleted += OnDownloadedUpdateXml;
            try
            {
                // Returns at once; the outcome arrives in OnDownloadedUpdateXml. Errors thrown
                // while starting the transfer are only logged here.
                _webClient.DownloadFileAsync(new Uri(_updateXmlRemotePath), _updateXmlLocalPath);
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error downloading update xml: " + e.Message);
            }
        }

        /// <summary>
        /// Switches the web client from XML handling to file handling, clears the previous update
        /// folder, sums the file sizes, then starts the first transfer.
        /// </summary>
        public void DownloadUpdate()
        {
            _webClient.DownloadFileCompleted -= OnDownloadedUpdateXml;
            _webClient.DownloadFileCompleted += OnDownloadedUpdateFile;
            _webClient.DownloadProgressChanged += OnDownloadProgressChanged;

            // Removes files left from an earlier attempt of the same GUID; a failed delete is
            // logged, and the download goes on anyway.
            if (Directory.Exists(UpdateFolderPath()))
            {
                try
                { 
                    Directory.Delete(UpdateFolderPath(), true);
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error deleting directory", e);
                }
            }

            HttpWebRequest request;
            HttpWebResponse response;

            // Each file is requested once, synchronously, only to read its ContentLength, so this
            // loop blocks the caller for one round trip per file.
            foreach (UpgradeXMLParser._FileInfo fileInfo in _updateInfo._ListInfo)
            {
                try
                {
                    request =
                        (HttpWebRequest) WebRequest.Create(new Uri(fileInfo.RemotePath));

                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.Proxy = _webProxy;
                    // The response is closed straight after its headers are read; the body is
                    // fetched later by the web client.
                    response = (HttpWebResponse) request.GetResponse();
                    _downloadProgress.BytesTotal += response.ContentLength;
                    response.Close();
                }
                catch (WebException e)
                {
                    // A failed size request raises the matching error event, but the loop
                    // continues and the download still begins below.
                    WebExceptionHandler(e, UpdateDownloadType.GETTING_UPDATE_FILE_SIZE);
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Error downloading update", e);
                }
            }

            // Reset before Start, so a second download does not carry over the elapsed time from
            // an earlier one.
            _downloadTime.Reset();
            _downloadTime.Start();
            DownloadNextUpdateFile();
        }


        /// <summary>
        /// Leaves the downloaded files in place and sets the in-progress flag that
        /// ContinuePendingInstall clears later.
        /// </summary>
        public void CloseLater()
        {
            Logger.Log.InfoFormat("User chose to complete install later: {0} ({1})",
                _updateInfo.Name, _updateInfo.GUID);

            SetInProgressRegistryValue(true);
        }

        /// <summary>
        /// Silently checks for any available downloaded updates and start installing them
        /// </summary>
        public void DownloadUpdateSilently()
        {
            // Without a local XML there is nothing to resume, so a full online check runs instead.
            if(!File.Exists(this._updateXmlLocalPath))
                this.CheckForUpdates();
            else
            {
                
                var updateInfoList = new List<UpgradeXMLParser._UpdateInfo>();

                // Retrieve the version string from the AutoUpdate registry key
                RegistryKey rootKey = Registry.LocalMachine;
                // The version is read again because this path skips CheckForUpdates, which would
                // normally set it.
                rootKey = rootKey.OpenSubKey("Software\\Research In Motion\\DesktopAutoUpdate");
                if (rootKey != null)
                    _version = rootKey.GetValue("Version").ToString();
                else
                    _version = "6.0.0.1";

                // If parsing fails, the method falls back to a full check. If it succeeds, the
                // first entry becomes the current update.
                if(this._upgradeXMLParser.ParseUpgradeXML(this._updateXmlLocalPath,
                    updateInfoList, this._version, this._language, true))
                {
                    var validNewUpdateExists = true;

                    /******************************************************************
                     * 
                     * Make sure that the current update file is not stale
                     * but ACTUALLY if a NEW VALID update exists so that we can
                     * NOW just download that update and overwrite the stale settings
                     * ****************************************************************/

                    this._updateInfo = updateInfoList[0];

                    // An update with no files, or one whose language does not match, counts as
                    // stale, and a new check replaces it.
                    if (this._updateInfo._ListInfo.Count == 0)
                    {

                        Logger.Log.Info("Starting new update because current update XML doesn't have " +
                                        "any files to execute: " + _updateInfo.Name);

                        validNewUpdateExists = false;
                    }
                    else if (this._updateInfo.LanguageMatched == false)
                    {

                        Logger.Log.Info("Starting new update because current update XML doesn't support " +
                                        "the current language: " + _updateInfo.Name);
                        
                        validNewUpdateExists = false;
                    }
                    
                    // GetUpdateFiles lets the listener choose the next step. Unlike
                    // ContinuePendingInstall, this path does not check that the files exist on
                    // disk.
                    if (validNewUpdateExists == true)
                    {

                        /******************************
                         * CONTINUE THE PENDING INSTALL
                         * ****************************/

                        if (GetUpdateFiles != null)
                            GetUpdateFiles(this, new EventArgs());
                    }
                    else
                    {
                        // Just check for any new updates, they may exist
                        this.CheckForUpdates();
                    }
                }
                else
                {
                    this.CheckForUpdates();
                }
            }

        }

        /// <summary>
        /// Resumes a deferred update from the local XML when all its files are still on disk.
        /// Otherwise it checks online again. When parsing fails it raises nothing.
        /// </summary>
        public void ContinuePendingInstall(UpdateDownloadType updateType)
        {
            // The flag is cleared first, even when the method falls back to a new check.
            SetInProgressRegistryValue(false);

            Logger.Log.Error("Continuing a pending install.");
            if(!File.Exists(this._updateXmlLocalPath))
                this.CheckForUpdates();
            else
            {
                var updateInfoList = new List<UpgradeXMLParser._UpdateInfo>();

                // Retrieve the version string from the AutoUpdate registry key
                RegistryKey rootKey = Registry.LocalMachine;
                rootKey = rootKey.OpenSubKey("Software\\Research In Motion\\DesktopAutoUpdate");
                if (rootKey != null)
                    this._version = rootKey.GetValue("Version").ToString();
                else
                    this._version = "6.0.0.1";

                if (this._upgradeXMLParser.ParseUpgradeXML(this._updateXmlLocalPath,
                    updateInfoList, this._version, this._language, true))
                {
                    var validNewUpdateExists = true;

                    /******************************************************************
                     * 
                     * Make sure that the current update file is not stale
                     * but ACTUALLY if a NEW VALID update exists so that we can
                     * NOW just download that update and overwrite the stale settings
                     * ****************************************************************/

                    this._updateInfo = updateInfoList[0];

                    if (this._updateInfo._ListInfo.Count == 0)
                    {

                        Logger.Log.Info("Starting new update because current update XML doesn't have any files " +
                                        "to execute: " + _updateInfo.Name);

                        validNewUpdateExists = false;
                    }
                    else if (this._updateInfo.LanguageMatched == false)
                    {

                        Logger.Log.Info("Starting new update because current update XML doesn't support the " +
                                        "current language: " + _updateInfo.Name);
                     
                        validNewUpdateExists = false;
                    }

                    // Loop through all files in the new upgrade xml
                    foreach (UpgradeXMLParser._FileInfo f in this._updateInfo._ListInfo)
                    {
                        // Check if the file exists on the local machine for the current update xml
                        // If one doesn't, this means this current local update xml is a new version
                        if (f.LocalName != null && !File.Exists(this.UpdateFolderPath() + @"\" + f.LocalName))
                        {
                            // One missing file, for example after the update folder was deleted,
                            // is enough to treat the local XML as a new update that needs a fresh
                            // check; entries with a null LocalName are not checked.
                            validNewUpdateExists = false;
                            break;
                        }
                    }

                    // DOWNLOADING_UPDATE replays a successful DownloadComplete, so the listener
                    // moves on to installing; INSTALLING_UPDATE raises StartInstall with null
                    // args; any other value does nothing.
                    if (validNewUpdateExists == true)
                    {

                        /******************************
                         * CONTINUE THE PENDING INSTALL
                         * ****************************/

                        if (updateType == UpdateDownloadType.DOWNLOADING_UPDATE)
                        {
                            // Raise complete event to run install as if it was install and not the start download
                            RaiseDownloadCompleteEvent(new DownloadCompleteArgs(false));
                        }
                        else if(updateType == UpdateDownloadType.INSTALLING_UPDATE)
                        {
                            
                            if (StartInstall != null)
                                StartInstall(this, null);
                        }
                    }
                    else
                    {
                        // Just check for any new updates, they may exist
                        this.CheckForUpdates();
                    }
                }
            }

        }


        #region Stalling/Pausing Processes

        /*******************************
         * Stalling and Pausing Process
         * *****************************/

        /// <summary>
        /// Stalls any further progress in the AutoUpdateModel state machine.
        /// </summary>
        public void StallInstall()
        {
            // Only file download completions check this flag; MSI, patch and process installs
            // already running are not held.
            this._installationStalled = true;
        }

        /// <summary>
        /// Continue the AutoUpdateModel state machine if a process was paused while this bool was up.
        /// </summary>
        public void ReInstateInstall()
        {
            // The held completion is replayed only when the web client is idle; otherwise it stays
            // held for a later call.
            this._installationStalled = false;

            // The held completion is replayed once; a later stall holds a new one or none.
            if(this._webClient.IsBusy == false && this._asyncCompletedCapturedEvent != null)
            {
                // The field is cleared before the replay, so a stall set again during the handler
                // can hold a new event without losing this one.
                AsyncCompletedEventArgs capturedEvent = this._asyncCompletedCapturedEvent;
                this._asyncCompletedCapturedEvent = null;
                this.OnDownloadedUpdateFile(null, capturedEvent);
            }
        }

        #endregion // Stalling/Pausing Processes

        #region Cancelling processes

        /*********************************
         * Cancelling Current Web Process
         * *******************************/

        /// <summary>
        /// Cancels the installation if the user requested it.
        /// </summary>
        public void CancelDownload()
        {
            // Reports the cancel at once through DownloadComplete with the error flag set, and
            // RaiseDownloadCompleteEvent detaches the file handler.
            Logger.Log.Info("User cancelled download");
            this._installationStalled = false; // This is required in case the process is stalled and the user tries to cancel it
            this._webClient.CancelAsync();
            // Drops any held completion so that ReInstateInstall cannot resume a cancelled
            // session.
            this._asyncCompletedCapturedEvent = null;

            // Raise cancelled as true
            RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
        }

        /// <summary>
        /// Cancel the updates, if an update has not been applied it will stay in the queue
        /// </summary>
        public void CancelInstall()
        {
            // Stops both kinds of installer: the MSI wrapper through Cancel, and a running process
            // by killing it.
            Logger.Log.Info("User cancelled installation");
            _msiWrapper.Cancel();
            
            // terminate any spawned installer EXE process
            try
            {
                // HasExited throws InvalidOperationException for a Process that was never started,
                // such as the placeholder from ResetFields.
                if (!_installProcess.HasExited)
                {
                    _installProcess.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // no installer process was started
            }
        }
        #endregion // Cancelling processes

        /// <summary>
        /// Install the updates one by one
        /// </summary>
        public void InstallUpdate()
        {
            // The download pass leaves _currentUpdateFile equal to the file count, so both indexes
            // are reset before the first entry runs.
            _currentUpdateFile = 0;
            _currentExecuteElement = 0;
            InstallNextUpdateFile();
        }
        /// <summary>
        /// Pause and resume are passed straight to the MSI wrapper; they have no effect on process
        /// entries.
        /// </summary>
        public void PauseInstaller()
        {
            if (_msiWrapper != null)
                _msiWrapper.Wait();
        }
        public void ResumeInstaller()
        {
            if (_msiWrapper != null)
                _msiWrapper.Resume();
        }

        /// <summary>
        /// Check to see if the autoupdate was run as administrator
        /// </summary>
        public bool UserCanInstall()
        {
            UserEnvironment env = new UserEnvironment();

            // Works out to UserAdmin or (not PreVista and UacEnabled): an administrator can always
            // install, and on later systems with UAC enabled a standard user can too, while a
            // standard user on an older system cannot.
            return (env.PreVista == false && (env.UserAdmin || env.UacEnabled)) || env.UserAdmin;
        }

        public bool IsProcessElevated()
        {
            UserEnvironment env = new UserEnvironment();
            return env.ProcessElevated;
        }


        /// <summary>
        /// Starts this same executable again with the given arguments and the runas verb, then
        /// shuts down the current WPF application.
        /// </summary>
        public void StartElevatedProcess(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.UseShellExecute = true;
            startInfo.Arguments = arguments;
            // The runas verb works only with UseShellExecute set to true, and it brings up the UAC
            // prompt.
            startInfo.Verb = "runas";
            startInfo.FileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            try
            {
                // If the prompt is declined, Process.Start throws, the shutdown is skipped, and
                // this instance keeps running.
                Process.Start(startInfo);
                Application.Current.Shutdown();
            }
            catch (Exception)
            {
                Logger.Log.Error("Exception while starting a new instance of AutoUpdate with elevated privileges. User may have canceled the UAC prompt window. ");
            }
        }


        /// <summary>
        /// Skips the current update file
        /// </summary>
        public void SkipUpdate()
        {
            // Records the skip per user under a subkey named after the update GUID;
            // OnDownloadedUpdateXml reads the value back and sets Skipped.
            Logger.Log.InfoFormat("User chose to skip update: {0} ({1})", 
                _updateInfo.Name, _updateInfo.GUID);

            RegistryKey rootKey = Registry.CurrentUser;

            try
            {
                rootKey = rootKey.CreateSubKey("Software\\Research In Motion\\DesktopAutoUpdate" + @"\" + _updateInfo.GUID);
                // Failures to write are swallowed, so the skip is lost without any log entry.
                rootKey.SetValue("SkipUpdate", 1);
            }
            catch (Exception)
            {
            }
        }
        #endregion // Public methods

        #region Async event handlers
        /// <summary>
        /// Handles the finished XML download. A WebException goes to WebExceptionHandler. Any other
        /// error, or a cancelled download, raises nothing. Otherwise the XML is parsed, and either
        /// UpdateAvailable or UpdateNotAvailable is raised.
        /// </summary>
        private void OnDownloadedUpdateXml(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error.GetType().Equals(typeof(WebException)))
                {
                    WebExceptionHandler(e.Error as WebException,
                        UpdateDownloadType.GETTING_UPDATE_XML);
                    return;
                }
            }
            else if (e.Cancelled == false)
            {
                List<UpgradeXMLParser._UpdateInfo> updateInfoList = new List<UpgradeXMLParser._UpdateInfo>();

                // Parse failure, an empty file list, a language mismatch or no entry with Install
                // set all lead to UpdateNotAvailable below.
                if (_upgradeXMLParser.ParseUpgradeXML(_updateXmlLocalPath, 
                    updateInfoList, _version, _language, true))
                {
                    var updateInstalled = false;

                    // start the update
                    _updateInfo = updateInfoList[0];

                    if(_updateInfo._ListInfo.Count == 0) {
                        Logger.Log.Info("Update skipped because it doesn't have any files to execute: "
                        + _updateInfo.Name);
                    } else if(_updateInfo.LanguageMatched == false) {
                        Logger.Log.Info("Update skipped because it doesn't support the current language: "
                        + _updateInfo.Name);
                    } else {
                        bool actionedFile = false;
                        // Looks for at least one execute entry with Install set; the inner break
                        // ends the entry scan, and the outer break ends the file scan.
                        foreach (UpgradeXMLParser._FileInfo file in _updateInfo._ListInfo)
                        {
                            foreach (UpgradeXMLParser._ExecuteAttr executeAttr in file._ListExeAttr)
                            {
                                if (executeAttr.Install == true)
                                {
                                    actionedFile = true;
                                    break;
                                }
                            }
                            if (actionedFile == true)
                            {
                                updateInstalled = true;
                                break;
                            }
                        }
                    }

                    if(updateInstalled) {
                        Logger.Log.Info("Valid update found: " + _updateInfo.Name);

                        // A skipped update is still reported as available, with Skipped set, so
                        // the listener decides whether to offer it.
                        RegistryKey rootKey = Registry.CurrentUser;
                        try
                        {
                            rootKey = rootKey.CreateSubKey("Software\\Research In Motion\\DesktopAutoUpdate" + @"\" + _updateInfo.GUID);
                            // GetValue returns 0 when the value is missing; a value that is not an
                            // int makes the cast throw, and the catch below swallows it.
                            if( (int)rootKey.GetValue("SkipUpdate", 0) == 1)
                            {
                                _updateInfo.Skipped = true;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Invoke UpdateAvailableDelegate and pass the important update info
                        // not necessarily an *availble update*, but a ok & available *update element*
                        if (UpdateAvailable != null)
                        {
                            // Only these display fields are copied for listeners; file lists and
                            // GUID stay inside the model.
                            UpdateInfo updateInfo = new UpdateInfo();
                            updateInfo.Name = this._updateInfo.Name;
                            updateInfo.Version = this._updateInfo.Version;
                            updateInfo.Bundle = this._updateInfo.Bundle;
                            updateInfo.Description = this._updateInfo.FormattedDescription;
                            updateInfo.Billboard = this._updateInfo.Billboard;
                            updateInfo.ReleaseNotesUrl = this._updateInfo.ReleaseNotesUrl;
                            updateInfo.Skipped = _updateInfo.Skipped;
                            UpdateAvailable(updateInfo);
                            return;
                        }
                    }
                }

                // Reached also when an installable update exists but UpdateAvailable has no
                // listener, because the return above is inside that check.
                Logger.Log.Info("No updates found");
                
                if(UpdateNotAvailable != null)
                    UpdateNotAvailable(this, new EventArgs());
            }
        }

        /// <summary>
        /// Checks run in this order: a stall holds any completion that was not cancelled; a cancel
        /// ends the download; an error ends it with the error flag set; a success moves to the next
        /// file.
        /// </summary>
        private void OnDownloadedUpdateFile(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled completion is not held even while stalled, so a cancel still reaches
            // DownloadComplete.
            if (_installationStalled && e.Cancelled == false)
            {
                // if we are waiting, hold onto the event for later
                this._asyncCompletedCapturedEvent = e;
                return;
            }

            if (e.Cancelled) {
                // Raise cancelled as true
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
                return;
            }
            
            if (e.Error != null)
            {
                // The failed file is at the current index, because the index moves only after a
                // success.
                UpgradeXMLParser._FileInfo fileInfo =
                    _updateInfo._ListInfo[_currentUpdateFile];
                
                if (e.Error.GetType().Equals(typeof(WebException)))
                {
                    this.WebExceptionHandler(e.Error as WebException, UpdateDownloadType.DOWNLOADING_UPDATE);
                }

                Logger.Log.Info("Error occured downloading file: " + fileInfo.RemotePath, e.Error);
                
                // Raise completed as true, cancelled as false
                RaiseDownloadCompleteEvent(new DownloadCompleteArgs(true));
            }
            else
            {
                // Saves the running total as the base for the next file; for example, after file 1
                // ends at 4,000,000 bytes, file 2 reporting 1,000,000 gives 5,000,000.
                _previousBytesDownloaded = _downloadProgress.BytesDownloaded;

                // Pre-increment: with 3 files, finishing the third makes the index 3, which ends
                // the download pass.
                if (++_currentUpdateFile >= _updateInfo._ListInfo.Count)
                {
                    // The progress handler is detached only on this successful path.
                    _webClient.DownloadProgressChanged -= OnDownloadProgressChanged;
                    
                    // Raise completed as true, cancelled as false
                    RaiseDownloadCompleteEvent(new DownloadCompleteArgs(false));
                    
                    return;
                }

                DownloadNextUpdateFile();
            }
        }

        /// <summary>
        /// Worked example: a total of 10,000,000 bytes, 4,000,000 downloaded and 8 seconds elapsed
        /// give 40 percent, 6,000,000 bytes remaining, 500,000 bytes per second and 12 seconds
        /// remaining.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _downloadProgress.BytesDownloaded = _previousBytesDownloaded + e.BytesReceived;

            // Multiplying by 100L keeps the product in long, so large byte counts don't overflow
            // before the division.
            _downloadProgress.Percentage = (_downloadProgress.BytesTotal != 0) ?
                (int)((100L * _downloadProgress.BytesDownloaded) / _downloadProgress.BytesTotal) : 0;

            long remainingBytesDownloaded = (_downloadProgress.BytesTotal != 0) ?
                _downloadProgress.BytesTotal - _downloadProgress.BytesDownloaded : 0;

            // Whole seconds are used, so during the first second the rate is 0 and
            // SecondsRemaining shows 0.
            long totalSeconds = (long)_downloadTime.Elapsed.TotalSeconds;

            long bytesPerSeconds = (totalSeconds != 0) ?
                _downloadProgress.BytesDownloaded / totalSeconds : 0;

            _downloadProgress.SecondsRemaining = (bytesPerSeconds != 0) ?
                remainingBytesDownloaded / bytesPerSeconds : 0;

            if (DownloadProgressChanged != null)
                DownloadProgressChanged(_downloadProgress);
        }

        private void OnInstallProgressChanged(InstallProgress progress)
        {
            if (InstallProgressChanged != null)
                InstallProgressChanged(progress);
        }

        /// <summary>
        /// Continues the chain after a process entry ends; the exit code decides between stopping
        /// with an error and moving to the next entry.
        /// </summary>
        private void OnProcessExited(object sender, EventArgs e)
        {
            // Detaching prevents a second call for the same process, because each launch attaches
            // the handler again to its new process.
            _installProcess.Exited -= OnProcessExited;

            UpgradeXMLParser._FileInfo fileInfo =
                _updateInfo._ListInfo[_currentUpdateFile];
            UpgradeXMLParser._ExecuteAttr executeAttr =
                fileInfo._ListExeAttr[_currentExecuteElement];

            // The path is worked out the same way as in InstallNextUpdateFile, but here it is used
            // only in the log messages.
            string updatePath = (executeAttr.Path != "") ?
                executeAttr.Path : fileInfo.LocalName;



            // Any nonzero exit code ends the whole install with the error flag set.
            if (_installProcess.ExitCode != 0)
            {
                Logger.Log.Info("Installer EXE " + updatePath +
                                " exited with error code: " + _installProcess.ExitCode);

                if (InstallComplete != null)
                    InstallComplete(new InstallCompleteArgs(true));
            }
            else
            {
                Logger.Log.Info("Installer EXE " + updatePath +
                                 " exited with error code 0");

                OnInstalledUpdateFile();
            }
        }
        #endregion // Async event handlers

        /// <summary>
        /// Advances to the next execute entry, moving to the next file after a file's last entry.
        /// For example, with one file of 2 entries, finishing entry 1 makes the element 2, which
        /// resets it to 0 and moves to file 1. That equals the count, so InstallComplete is raised
        /// without an error.
        /// </summary>
        private void OnInstalledUpdateFile()
        {
            if (++_currentExecuteElement >=
                _updateInfo._ListInfo[_currentUpdateFile]._ListExeAttr.Count)
            {
                _currentExecuteElement = 0;
                _currentUpdateFile++;
            }

            if (_currentUpdateFile >= _updateInfo._ListInfo.Count)
            {
                if (InstallComplete != null)
                    InstallComplete(new InstallCompleteArgs(false));
            }
            else
            {
                // For MSI and patch entries, this method and InstallNextUpdateFile call each other
                // directly, so a run of such entries finishes within a single call stack.
                InstallNextUpdateFile();
            }
        }
    }
}
