using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;
using CalneVio.Common.Events;
using CalneVio.HttpServerSetup;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Sync.MobileAlbumArt;
using Torrora.Media.Sync.Listener;
using Torrora.Media.Source.Music;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Device;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
using Torrora.Media.Sync.Utils;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using System.Security.Cryptography;
using System.Linq;

namespace Torrora.Media.Sync.MobileMediaSync
{
    //<summary>
    //    Handles tale-le specific tasks for MediaSync (on the tale-le side)
    //</summary>
    public class MobileChangeHandler : DisposableBase
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly RNGCryptoServiceProvider _random;

        //Background task for all the work involved with updating the tle file and loading album art
        private Task _mobileMediaUpdatesTask;

        //Changes that we were unable to successfully apply
        private IList<FailedChange> _failedChanges;

        private static object __deviceTokenAccessLock = new object();
        /// <summary>
        /// Sets both how many random bytes are generated and how many are written. Lowering it
        /// after tokens exist changes the length of newly written tokens.
        /// </summary>
        public int DeviceTokenByteLength = 40;

        public MobileChangeHandler(IUnityContainer container)
        {
            _container = container;
            _eventAggregator = _container.Resolve<IEventAggregator>();
            _random = new RNGCryptoServiceProvider();
        }

        /// <summary>
        /// Applies all mobile media changes.  
        /// </summary>
        public static IList<FailedChange> ApplyMobileMediaChanges(DeviceChanges deviceChanges, IFilePath updatedChangesFile, MediaSource mediaSource, IMusicLibrary musicLibrary, IUnityContainer unityContainer)
        {
            // Only iTunes and WindowsMediaPlayer map to an updater; any other source gives null.
            MediaSourceUpdater mediaSourceUpdater = GetMediaSourceUpdater(mediaSource);
            bool hasOutstandingPlaylistChanges = HasOutstandingPlaylistChanges(deviceChanges, musicLibrary, mediaSourceUpdater);
            bool hasOutstandingTrackChanges = HasOutstandingTrackChanges(deviceChanges.DeviceChangedTracks, musicLibrary);

            // Stays null when there are no outstanding track or playlist changes, or no updater.
            IList<FailedChange> failedChangeAggregator = null;

            // If we have outstanding track or playlist changes, delegate updating the media source to the appropriate updater (WMP or iTunes)
            if (mediaSourceUpdater != null && (hasOutstandingTrackChanges || hasOutstandingPlaylistChanges))
            {
                failedChangeAggregator = mediaSourceUpdater.ApplySourceChanges(deviceChanges, musicLibrary, unityContainer);
            }

            if (updatedChangesFile != null)
            {
                // Retain any changes we could not apply in the changes file.
                // We do this even if we have no failed changes to apply in order to update the result log
                if (deviceChanges.DeviceChangedTracks.Count > 0 || (deviceChanges.DeviceChangedPlaylists.Count > 0) || (deviceChanges.DeviceDeletedPlaylists.Count > 0))
                {
                    using (Stream retainedChangeOutputStream = updatedChangesFile.Create())
                    {
                        deviceChanges.WriteRetainedChangesToDevice(retainedChangeOutputStream);
                    }
                }
            }
            return failedChangeAggregator;
        }

        public void StartMobileMediaUpdatesTask(IGallaViaInfo device, IMusicLibrary library, MediaSource mediaSource, DeviceMediaContent deviceMediaContent,
                                                bool writeOnly, IContentCompatibility contentCompatibility, IList<IMusicTrack> selectedTracks)
        {
            IGallaViaDriveInfo drive = device.CurrentDrive;
            ICapability capability = device.Capability;
            // Nothing is started or published when the library, drive or capability is missing.
            if (library == null || drive == null || capability == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Returning from SyncDeviceWithMusicSource - drive/library/capability is null");
                return;
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "MMS: sync device with desktop starting...");

            _eventAggregator.GetEvent<MobileSyncStartedEvent>().Publish(VoidType.Instance);

            // Stops any earlier run before the field is replaced, so two updates never write the
            // same device files at once.
            Task.Stop(_mobileMediaUpdatesTask);
            _mobileMediaUpdatesTask = new Task("Sync_Device_With_Desktop", LogManager.Logger);
            // Steps run in this order inside one operation. Hosts, certificate, token and settings
            // are written before the library and album art copy, which is the longest step and
            // checks for cancellation.
            _mobileMediaUpdatesTask.AddOperation(() =>
            {
                WriteIpAddressToDevice(drive, library);
                WriteServerCertificateToDevice(drive, library);
                UpdateDeviceToken(device, drive, library);
                UpdateDeviceSettings(drive.Settings, library.Id);
                CopyMobileMediaSyncLibrary(device.Pin, drive, _mobileMediaUpdatesTask, library, mediaSource, selectedTracks, contentCompatibility);
            });
            // The changes and the changes-file path are captured now, outside the background
            // operation.
            DeviceChanges deviceChanges = deviceMediaContent.DeviceChanges;
            IFilePath updatedChangesFile = deviceMediaContent.GetChangesFile();
            if (!writeOnly)
            {
                // Device changes are applied only after the library copy, and only when writeOnly
                // is false. The result lands in _failedChanges.
                _mobileMediaUpdatesTask.AddOperation(() => _failedChanges = ApplyMobileMediaChanges(deviceChanges, updatedChangesFile, mediaSource, library, _container));
            }

            // Both the completion path and the exception path publish MobileSyncCompleteEvent and
            // set _failedChanges to null.
            _mobileMediaUpdatesTask.WhenComplete(OnDeviceChangesApplied);
            _mobileMediaUpdatesTask.ExceptionDelegate = OnApplyChangesException;
            _mobileMediaUpdatesTask.RunOnThreadPool();
        }

        private void UpdateDeviceSettings(DriveSettings settings, IntegerLibraryId libraryId)
        {
            string newLibraryIdString = libraryId.ToFileNameString();
            // Enables remote and wifi and points the device at this library's file-name id before
            // saving.
            settings.ShowRemote = true;
            settings.WifiEnabled = true;
            settings.LibraryId = newLibraryIdString;
            settings.SaveSettings();
        }

        public void WaitForMobileTasksToFinish()
        {
            Task.WaitForFinish(_mobileMediaUpdatesTask);
        }

        /// <summary>
        /// Get the changes that could not be applied on the desktop
        /// </summary>
        public IList<FailedChange> FailedChanges
        {
            get { return _failedChanges; }
        }

        private bool OnApplyChangesException(Exception exception)
        {
            _eventAggregator.GetEvent<MobileSyncCompleteEvent>().Publish(VoidType.Instance);
            _failedChanges = null;
            return false;
        }

        private void OnDeviceChangesApplied()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "MMS: sync device with desktop complete.");
            _eventAggregator.GetEvent<MobileSyncCompleteEvent>().Publish(VoidType.Instance);
            _failedChanges = null;
        }

        public IUnityContainer Container
        {
            get { return _container; }
        }

        public void CopyMobileMediaSyncLibrary(uint devicePin, IGallaViaDriveInfo currentDrive, ICancelable task, IMusicLibrary library,
                                               MediaSource mediaSource, IList<IMusicTrack> selectedTracks, IContentCompatibility compatibility)
        {
            // Cancellation is checked between the long steps so a stop request ends the copy early
            // without writing the tle file.
            WriteStubFilesToDrive(devicePin, currentDrive, library);
            if (task.IsCancelRequested)
                return;

            // Read previous cached album art ids and file size
            AlbumArtCache cache = new AlbumArtCache(library.Id);
            IDictionary<IntegerAlbumId, int> updatedAlbumArtCache = cache.UpdateLocalCache(library, task);
            if (task.IsCancelRequested)
                return;

            // Compare lists of existing art ids between the device and computer and synchronize the art files
            AlbumArtSynchronizer synchronizer = new AlbumArtSynchronizer(currentDrive, cache.ArtCacheDirectory);
            synchronizer.SyncArtFiles(updatedAlbumArtCache, task);
            if (task.IsCancelRequested)
                return;

            // Null the save out the device changes file since we're writing a new Tle file
            AlbumArtChangesFile artChangesFile = new AlbumArtChangesFile(devicePin, library.Id);
            // The album art changes file is cleared before the new tle file is written.
            artChangesFile.ClearAllChanges();

            // Delete old art files from the device 
            DeleteLegacyAlbumArtFiles(currentDrive, library);

            WriteTleToDrive(devicePin, currentDrive, updatedAlbumArtCache, task, library, mediaSource, selectedTracks, compatibility, new MobileMediaSyncDisconnectedRegistryManager());
        }

        private static void WriteTleToDrive(uint devicePin, IDriveInfo drive, IDictionary<IntegerAlbumId, int> albumsWithArt, ICancelable task, IMusicLibrary musicLibrary, MediaSource source,
                                            IList<IMusicTrack> selectedTracks, IContentCompatibility compatibility, IMobileMediaSyncDisconnectedConfigurationManager deviceConfigurationManager)
        {
            // The tle file is named after the library id in the device settings folder. It is
            // built under a ".tmp" name first, so a cancelled write never replaces the existing
            // file.
            IFilePath finalName = drive.MediaPaths.SettingsPath.ChildFileWithExtension(musicLibrary.Id.ToFileNameString(), "tle");
            string tempName = finalName.OriginalPath + ".tmp";

            IFilePath tempNamePath = new FilePath(tempName);
            using (Stream outputStream = tempNamePath.OpenFile(FileMode.Create, FileAccess.ReadWrite))
            {
                if (task.IsCancelRequested == false)
                {
                    DeviceLibraryUpdater updater = new DeviceLibraryUpdater(deviceConfigurationManager, devicePin, compatibility, selectedTracks, source, musicLibrary);
                    if (!updater.SyncLibraryToDevice(outputStream, albumsWithArt, task))
                        return;
                }
            }

            if (task.IsCancelRequested == false)
            {
                // The temp file replaces the final file only when the task was not cancelled;
                // ReplaceExisting overwrites the previous tle.
                tempNamePath.TryMove(finalName, MoveFileFlags.ReplaceExisting);
            }
            else
            {
                // On cancellation the partial temp file is removed and the old tle file stays in
                // place.
                tempNamePath.TryDelete();
            }
        }

        private void WriteStubFilesToDrive(uint devicePin, IGallaViaDriveInfo drive, IMusicLibrary library)
        {
            // These files are created empty only when missing, so contents from earlier syncs are
            // kept. An IOException on one file is logged and the loop carries on with the next.
            string[] stubFileExtensions = new string[] { "changes.dat", "cache.dat", "trk", "hosts" };

            IFolderPath settingsFolder = drive.MediaPaths.SettingsPath;
            IntegerLibraryId libraryId = library.Id;

            foreach (string fileExtension in stubFileExtensions)
            {
                IFilePath filePath = settingsFolder.ChildFileWithExtension(libraryId.ToFileNameString(), fileExtension);

                try
                {
                    if (!filePath.Exists)
                    {
                        Stream writeOutputStram = filePath.Create();
                        writeOutputStram.Close();
                    }
                }
                catch (IOException exception)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_WRITE_TLE_ERROR);
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to create stub files on device.");
                }
            }

            // When the fenreto file does not exist yet, committing an empty transaction creates it.
            // The selected-item cache is then saved into it on every sync.
            IFilePath csFilePath = settingsFolder.ChildFileWithExtension(libraryId.ToFileNameString(), "fenreto");
            if (!csFilePath.Exists)
            {
                AccessorCachedTransactionFiles cachedTransactionFiles = _container.Resolve<AccessorCachedTransactionFiles>();


                ISyncTransactionDataAccess dataAccess = cachedTransactionFiles.GetDataAccess<SyncTransactionDataAccessForImport>(csFilePath, null);

                dataAccess.Commit();
            }
            MobileSelectedItemDisconnectedCache cache = new MobileSelectedItemDisconnectedCache(devicePin, library, Container);
            cache.SaveNewCacheFile(csFilePath);
        }

        private static MediaSourceUpdater GetMediaSourceUpdater(MediaSource source)
        {
            MediaSourceUpdater sourceUpdater = null;

            // Create a media source updater if a conversion path has been found for the current media format
            switch (source)
            {
                case MediaSource.iTunes:
                    sourceUpdater = new iTunesUpdater();
                    break;
                case MediaSource.WindowsMediaPlayer:
                    sourceUpdater = new WmpUpdater();
                    break;
            }
            return sourceUpdater;
        }

        private void WriteIpAddressToDevice(IGallaViaDriveInfo drive, IMusicLibrary library)
        {
            try
            {
                string libraryIdString = library.Id.ToFileNameString();

                IFilePath hostFilePath = drive.MediaPaths.SettingsPath.ChildFileWithExtension(libraryIdString, "hosts");
                using (Stream stream = hostFilePath.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // First read the Last IP address in the file
                    string lastIpAddress = ReadLastIpAddressFromHostsFile(stream);

                    // Because the IP address from the LAST entry in the hosts file never shows up in this list of IP 
                    // addresses, we still need to write that one back into the hosts file
                    List<string> hostsFileContents = new List<string>();
                    // Only IPv4 local addresses are listed. An address equal to the previous last
                    // entry is held back so it is not written twice.
                    IEnumerable<IPAddress> enlistedIPAddresses = SystemEnvironment.Instance.GetLocalIpAddresses(AddressFamily.InterNetwork);
                    foreach (IPAddress ipAddress in enlistedIPAddresses)
                    {
                        string currentIp = ipAddress.ToString();
                        if (currentIp.Equals(lastIpAddress))
                        {
                            // This is the last ip address, and it should be written out last, so 
                            // keep him out of this list
                            lastIpAddress = currentIp;
                        }
                        else
                        {
                            hostsFileContents.Add(currentIp);
                        }
                    }

                    // Re-add the last IP address back into the file so it's available to the device if needed
                    hostsFileContents.Add(lastIpAddress);

                    // First erase all of the existing data
                    stream.SetLength(0);

                    // Then write back out all of the IP Address data with corrected line endings
                    foreach (string ip in hostsFileContents)
                    {
                        // Each line is "mediasync <ip>" followed by CRLF.
                        // ReadLastIpAddressFromHostsFile strips exactly this prefix.
                        string jldTag = string.Format(CultureInfo.InvariantCulture, "{0} {1}", "mediasync", ip);
                        byte[] tagBytes = Encoding.UTF8.GetBytes(jldTag);
                        byte[] newlineBytes = Encoding.UTF8.GetBytes("\r\n");
                        stream.Write(tagBytes, 0, tagBytes.Length);
                        stream.Write(newlineBytes, 0, newlineBytes.Length);
                    }
                    stream.Flush();
                }
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to write IP addresses to device.");
            }
        }

        private void WriteServerCertificateToDevice(IGallaViaDriveInfo drive, IMusicLibrary library)
        {
            try
            {
                string libraryIdString = library.Id.ToFileNameString();

                IFilePath hostFilePath = drive.MediaPaths.SettingsPath.ChildFileWithExtension(libraryIdString, "cert");
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = CertificateStore.PreferredCertificate();

                // With no preferred certificate nothing is written, and any existing cert file on
                // the device is left as it is.
                if (cert != null)
                {
                    // Exporting as X509ContentType.Cert yields only the DER-encoded public
                    // certificate; no private key is written to the device.
                    byte[] publicBytes = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);
                    using (Stream stream = hostFilePath.OpenWrite())
                    {
                        // Best practice according to https://en.wikipedia.org/wiki/X.509#Obtaining_certificates_from_certificate_authorities
                        // Write out base64 version of certificate to appease lame C/C++ libraries.
                        byte[] headerBytes = Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\r\n");
                        // InsertLineBreaks breaks the Base64 text into 76-character lines
                        // separated by CRLF, which the BEGIN and END lines then wrap.
                        string base64Cert = Convert.ToBase64String(publicBytes, Base64FormattingOptions.InsertLineBreaks);
                        byte[] base64CertBytes = Encoding.ASCII.GetBytes(base64Cert);
                        byte[] footerBytes = Encoding.ASCII.GetBytes("\r\n-----END CERTIFICATE-----\r\n");

                        stream.Write(headerBytes, 0, headerBytes.Length);
                        stream.Write(base64CertBytes, 0, base64CertBytes.Length);
                        stream.Write(footerBytes, 0, footerBytes.Length);
                        stream.Flush();
                    }
                }
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to write certificate to device.");
            }
        }

        private void UpdateDeviceToken(IGallaViaInfo device, IDriveInfo drive, IReadOnlyLibrarySimple library)
        {
            // A fresh random token is made on every sync. The same bytes go to the desktop file,
            // stored per device pin under universal library id 0, and to the device file, stored
            // per library id. The two copies therefore always match after a successful run.
            byte[] passBytes = GenerateRemoteDeviceToken(device, library.Id);

            try
            {
                IFilePath pskFile = DeviceFileForToken(drive, library.Id);
                // Write the token to the device
                WriteTokenFile(pskFile, passBytes);
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to write token to device.");
            }
        }

        private IFilePath DesktopFileForDeviceToken(uint pin, IntegerLibraryId libraryId)
        {
            // The pin is written as uppercase hex without padding to name the per-device folder.
            // For example, pin 255 gives folder "FF".
            string hexPin = pin.ToString("X");
            IFolderPath perDeviceFolder = MediaSyncConstantFolders.PerDeviceApplicationData.Combine(hexPin);
            perDeviceFolder.EnsureExists();
            IFilePath pskFile = perDeviceFolder.ChildFileWithExtension(libraryId.ToFileNameString(), "psk");
            return pskFile;
        }

        private IFilePath DeviceFileForToken(IDriveInfo drive, IntegerLibraryId libraryId)
        {
            IFilePath pskFile = drive.MediaPaths.SettingsPath.ChildFileWithExtension(libraryId.ToFileNameString(), "psk");
            return pskFile;
        }

        private void WriteTokenFile(IFilePath pskFile, byte[] passBytes)
        {
            using (Stream passStream = pskFile.OpenWrite())
            {
                // Write string to file
                byte[] temporaryPassBytes = new byte[DeviceTokenByteLength];
                // Copies exactly DeviceTokenByteLength bytes, so passBytes must be at least that
                // long or Array.Copy throws. With 40 bytes the Base64 text is 56 ASCII characters:
                // 13 full 3-byte groups, plus one leftover byte padded with "==".
                Array.Copy(passBytes, 0, temporaryPassBytes, 0, temporaryPassBytes.Length);

                string preSharedKey = Convert.ToBase64String(temporaryPassBytes);
                byte[] preSharedKeyBytes = Encoding.ASCII.GetBytes(preSharedKey);
                passStream.Write(preSharedKeyBytes, 0, preSharedKeyBytes.Length);
                passStream.Flush();
            }
        }

        private IntegerLibraryId DesktopUniversalLibraryId()
        {
            return new IntegerLibraryId(0);
        }

        internal string GetExpectedRemoteDeviceToken(uint pin)
        {
            IntegerLibraryId libraryId = DesktopUniversalLibraryId();
            IFilePath desktopFilePath = DesktopFileForDeviceToken(pin, libraryId);
            string token;
            lock (__deviceTokenAccessLock)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(desktopFilePath.OpenRead()))
                    {
                        // The token file holds a single Base64 line with no newline, so ReadLine
                        // returns the whole token. An empty file yields null rather than an empty
                        // string.
                        token = reader.ReadLine();
                    }
                }
                catch (IOException exception)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "Could not read desktop token file.");
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                    // A read failure is logged and turns into an empty token for the caller.
                    token = string.Empty;
                }
            }
            return token;
        }

        /// <summary>
        /// The desktop copy is written before the bytes are returned. If that write fails it is
        /// only logged, and the device still receives the new token.
        /// </summary>
        private byte[] GenerateRemoteDeviceToken(IGallaViaInfo device, IntegerLibraryId libraryId)
        {
            byte[] passBytes = new byte[DeviceTokenByteLength];
            _random.GetBytes(passBytes);

            try
            {
                IntegerLibraryId universalLibraryId = DesktopUniversalLibraryId();
                IFilePath pskFileOnDesktop = DesktopFileForDeviceToken(device.Pin, universalLibraryId);
                // The static lock makes this write and the ReadLine in
                // GetExpectedRemoteDeviceToken take turns, across every handler instance, so a
                // reader never sees a half-written token file.
                lock (__deviceTokenAccessLock)
                {
                    WriteTokenFile(pskFileOnDesktop, passBytes);
                }
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to write token to desktop.");
            }

            return passBytes;
        }

        private string ReadLastIpAddressFromHostsFile(Stream hostStream)
        {
            List<string> hostsFileContents = new List<string>();

            // Default IP address (is this applicable/valid?)
            string lastIpAddress = "0.0.0.0";

            try
            {
                // The reader is deliberately not disposed, because disposing it would close the
                // hosts stream that the caller still rewrites.
                StreamReader sr = new StreamReader(hostStream);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();

                    // Blank lines are skipped, so a trailing CRLF does not make the last entry
                    // empty.
                    if (!string.IsNullOrEmpty(line))
                    {
                        hostsFileContents.Add(line);
                    }
                }

                // Grab the previous IP from the hosts file
                if (hostsFileContents.Count > 0)
                {
                    lastIpAddress = hostsFileContents.Last();
                    // Removes the "mediasync " prefix so the value compares equal to
                    // IPAddress.ToString() output.
                    lastIpAddress = lastIpAddress.Replace("mediasync ", "");
                }
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_GENERAL_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to read IP addresses from device.");
            }

            return lastIpAddress;
        }

        private static bool HasOutstandingTrackChanges(IDictionary<long, DeviceTrackInfo> deviceTrackChanges, IMusicLibrary library)
        {
            foreach (DeviceTrackInfo trackInfo in deviceTrackChanges.Values)
            {
                IMusicTrack track;
                // A track counts only when it still resolves in the library and its play count
                // changed on the device.
                if (library.TryResolve(new IntegerTrackId(trackInfo.Id), out track) && trackInfo.OriginalPlayCount != trackInfo.NewPlayCount)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasOutstandingPlaylistChanges(DeviceChanges deviceChanges, IMusicLibrary musicLibrary, MediaSourceUpdater mediaSourceUpdater)
        {
            bool hasPendingPlaylistChanges = false;
            // Check for playlist changes
            foreach (DevicePlaylistInfo deviceEditedPlaylist in deviceChanges.DeviceChangedPlaylists.Values)
            {
                // Null when the id does not resolve or the item is not a MusicPlaylist. The rename
                // handling below relies on that null.
                var editedPlaylist = musicLibrary[new IntegerPlaylistId(deviceEditedPlaylist.Id)] as MusicPlaylist;
                // If this is an rename operation check to see if a playlist already exists with this new name and alter the device changes object accordingly
                // we check for editedPlaylist being null so that this rename processing only occurs when the playlist cannot be resolved by ID.
                // This situation can come about if the playlist has been created on the device - in which case, nothing really needs to happen in this if block -
                // or if the playlist has been renamed on the device. In this scenario, we do want to check if the new name is already used in another playlist
                // and move the ball forward as appropriate
                if (!string.IsNullOrEmpty(deviceEditedPlaylist.NewName))
                {
                    if (editedPlaylist == null)
                    {
                        foreach (MusicPlaylist destPlaylist in musicLibrary.Playlists)
                        {
                            // Names are compared case-insensitively with the invariant culture. A
                            // match on the new name redirects the change to that playlist's id and
                            // clears the rename.
                            if (destPlaylist.Name.Equals(deviceEditedPlaylist.NewName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                deviceEditedPlaylist.Id = destPlaylist.Id.AsInt64;
                                deviceEditedPlaylist.NewName = string.Empty;
                                editedPlaylist = destPlaylist;
                                break;
                            }

                            
                            // A match on the original name redirects the id but keeps the rename
                            // pending.
                            if (destPlaylist.Name.Equals(deviceEditedPlaylist.OriginalName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                deviceEditedPlaylist.Id = destPlaylist.Id.AsInt64;
                                editedPlaylist = destPlaylist;
                                break;
                            }
                        }
                    }

                    // If this playlist already exists and isn't the playlist that we're trying to rename then we need to make sure that the original name of the playlist
                    // doesn't exist, otherwise we're just going to create a new playlist with the same name as the old one. 
                    if (editedPlaylist == null || (!string.IsNullOrEmpty(deviceEditedPlaylist.NewName) && deviceEditedPlaylist.NewName != deviceEditedPlaylist.OriginalName))
                    {
                        hasPendingPlaylistChanges = true;
                    }
                }

                ArrayList sortedTracksAndPlaySkipCounts;
                // The first edit that yields ordered playlist edits ends the scan of further
                // edits.
                if (mediaSourceUpdater != null && mediaSourceUpdater.TryGetOrderedPlaylistEdits(deviceEditedPlaylist, editedPlaylist, false, out sortedTracksAndPlaySkipCounts))
                {
                    hasPendingPlaylistChanges = true;
                    break;
                }
            }

            // Check for playlist deletes - note that we have to do this after we've completed the check for various playlist edits because the 
            // editing operation may resolve a new playlist ID by the new name which means that the playlist referred to by original ID was deleted.
            foreach (DevicePlaylistInfo deviceDeletedPlaylist in deviceChanges.DeviceDeletedPlaylists.Values)
            {
                IMusicPlaylist editedPlaylist;
                // Only call the delete if the playlist is still located on the desktop. The user may have edited and deleted the 
                // playlist on the device, so the playlist may not exist on the desktop. This can happen when doing delete ordering and
                // moving a playlist up (which actually deletes it on the device, but doesn't delete it on the desktop, since its a moved playlist)
                // If the playlist is still on the desktop, make sure that we flag the delete information to be retained until the delete can be processed
                if (musicLibrary.TryResolve(new IntegerPlaylistId(deviceDeletedPlaylist.Id), out editedPlaylist))
                {
                    // Deletes of playlists still present on the desktop are kept in the changes
                    // file until they are processed.
                    deviceDeletedPlaylist.RetainDeleteChange = true;
                    hasPendingPlaylistChanges = true;
                }
                // Unmark the delete if we've ended up editing the playlist. We'll process the delete via a 
                // lookup by name in the editing code.
                else if (deviceChanges.DeviceChangedPlaylists.ContainsKey(deviceDeletedPlaylist.Id))
                {
                    // The delete is dropped when an edit with the same id exists; the edit path
                    // handles it by name.
                    deviceDeletedPlaylist.RetainDeleteChange = false;
                }
            }

            return hasPendingPlaylistChanges;
        }

        public void DeleteLegacyAlbumArtFiles(IGallaViaDriveInfo currentDrive, IMusicLibrary library)
        {
            IntegerLibraryId id = library.Id;
            IFolderPath currConfigDir = currentDrive.MediaPaths.SettingsPath;
            IFilePath artFile = currConfigDir.ChildFileWithExtension(id.ToFileNameString(), "art");
            // Removes the art file for this library from the device settings folder; TryDelete is
            // used so a missing file does not stop the copy.
            artFile.TryDelete();
        }

        /// <summary>
        /// This function accesses the user's application data folder to get the location of the file that holds album art offsets
        /// from the last successful sync
        /// </summary>
        /// <param name="library"></param>
        /// <returns></returns>
        public static IDictionary<IntegerAlbumId, int> ReadCachedArtOffsetsFromFile(string devicePin, IMusicLibrary library)
        {
            IFilePath cachedAlbumArtOffsetPath = GetCachedAlbumArtOffsetPath(devicePin, library.Id);
            try
            {
                if (cachedAlbumArtOffsetPath.Exists)
                {
                    using (Stream readStream = cachedAlbumArtOffsetPath.OpenRead())
                    {
                        return ArtOffsetDictionarySerializer.Deserialize(readStream);
                    }
                }
            }
            catch (IOException exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_WRITE_TLE_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to read album art offsets.");
            }
            // Returns an empty dictionary when the file is missing or cannot be read.
            return new Dictionary<IntegerAlbumId, int>();
        }

        /// <summary>
        /// This function accesses the user's application data folder to get the location from which to serialize the last successful
        /// sync for album art.
        /// </summary>
        /// <param name="libraryId"></param>
        /// <returns></returns>
        private static IFilePath GetCachedAlbumArtOffsetPath(string devicePin, IntegerLibraryId libraryId)
        {
            // Pin and library id are joined with no separator, for example "1A" and "3" give
            // "1A3".
            string fileBaseName = string.Format("{0}{1}", devicePin, libraryId.ToFileNameString());

            return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension(fileBaseName, ".artoffset");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the running update so no background work touches the device after
                // disposal.
                Task.Stop(_mobileMediaUpdatesTask);
                _mobileMediaUpdatesTask = null;
            }

            base.Dispose(disposing);
        }
    }
}
