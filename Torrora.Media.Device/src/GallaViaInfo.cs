using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DeviceCharacteristics;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.FileSystem;
using Torrora.Media.Common;
using Torrora.Media.Device.Support;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Represents a GallaVia and its capabilities.
    /// </summary>
    public sealed class GallaViaInfo : DisposableBase, IGallaViaInfo
    {
        /// <summary>
        /// Associated device.
        /// </summary>
        private readonly IDevice _associatedDevice;

        /// <summary>
        /// Currently selected drive.
        /// </summary>
        private IGallaViaDriveInfo _currentDrive;

        /// <summary>
        /// Failed drives.
        /// </summary>
        private readonly List<IGallaViaDriveInfo> _failedDrives;

        /// <summary>
        /// Stores a list of supported media volumes on the GallaVia.
        /// 
        /// Access to this list should be synchronized using _drivesLock.
        /// </summary>
        private readonly List<IGallaViaDriveInfo> _drives;

        /// <summary>
        /// Store settings specific to this device.
        /// </summary>
        private readonly DeviceSettings _settings;

        /// <summary>
        /// The UNC path repository.
        /// </summary>
        private readonly UncPathRepository _uncPathRepository = new UncPathRepository();

        /// <summary>
        /// Lock object that must be used whenever _drives is being accessed. 
        /// 
        /// We tried to use _drives, directly, but the underlying ReadOnlyCollection
        /// could still throw an exception during enumeration when the list is changed.
        /// </summary>
        private readonly object _drivesLock = new object();

        /// <summary>
        /// Whether the device WMS version info has been checked.
        /// </summary>
        private bool _haveWmsVersionInfo;

        /// <summary>
        /// Holds one device's drive list, settings and capability table. Drives stay empty until
        /// RefreshDriveInfo runs, and Capability stays null until CreateDeviceCapabilityTable runs.
        /// </summary>
        public GallaViaInfo(IDevice device)
        {
            _associatedDevice = device;
            _drives = new List<IGallaViaDriveInfo>();
            _failedDrives = new List<IGallaViaDriveInfo>();
            _settings = new DeviceSettings(this);
        }

        #region Properties

        /// <summary>
        /// Associated device.
        /// </summary>
        public IDevice AssociatedDevice
        {
            get
            {
                return _associatedDevice;
            }
        }

        /// <summary>
        ///     Unique id of this GallaVia device.
        /// </summary>
        public uint Pin
        {
            get
            {
                return _associatedDevice.PIN;
            }
        }

        /// <summary>
        ///     Device class of this GallaVia device.
        /// </summary>
        public DeviceClassType DeviceClass
        {
            get
            {
                return _associatedDevice.DeviceClass;
            }
        }

        /// <summary>
        ///     Model name of the device.
        /// </summary>
        public string ModelName
        {
            get
            {
                return _associatedDevice.Characteristics.ModelName;
            }
        }

        public string FriendlyName
        {
            get
            {
            	return _associatedDevice.FriendlyName;
            }
        }

		/// <summary>
        ///     Model number of the device.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                return _associatedDevice.Characteristics.ModelNumber;
            }
        }

        /// <summary>
        /// Currently selected drive.
        /// </summary>
        public bool IsActive { get; set; }

        public bool IsTransportAvailable { get; private set; }

        public bool Connect()
        {
            lock (_drivesLock)
            {
                if (IsTransportAvailable)
                {
                    return false;
                }

                // Without USB mass storage the volumes are reached through DFTP over the desktop
                // transport.
                RefreshDriveInfo(!_associatedDevice.TransportSupported(TransportType.MassStorage), null);
                CreateDeviceCapabilityTable();
                IsTransportAvailable = true;
                Torrora.Common.Utilities.Events.Eventer.Raise(this, TransportAvailable);
                return true;
            }
        }

        public bool Disconnect()
        {
            lock (_drivesLock)
            {
                if (!IsTransportAvailable)
                {
                    return false;
                }

                foreach (IGallaViaDriveInfo drive in _drives.Concat(_failedDrives))
                {
                    drive.Dispose();
                }
                _drives.Clear();
                _failedDrives.Clear();
                _currentDrive = null;
                IsTransportAvailable = false;
                Torrora.Common.Utilities.Events.Eventer.Raise(this, TransportUnavailable);
                return true;
            }
        }

        public event EventHandler DeviceActive;
        public event EventHandler DeviceInactive;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;
        public event EventHandler TransportAvailable;
        public event EventHandler TransportUnavailable;
        public event EventHandler<DeviceStatusEventArgs> TransportFailed;

        /// <summary>The drive the media goes to (the current drive).</summary>
        public IGallaViaDriveInfo UnifiedDrive
        {
            get { return CurrentDrive; }
        }

        public IFolderPath UnifiedFolderPath
        {
            get { return CurrentDrive != null ? CurrentDrive.RootFolderPathForMedia : null; }
        }

        public Torrora.Media.IThumbnailService ThumbnailService
        {
            get { return new DeviceThumbnailService(_associatedDevice); }
        }

        public CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient MetaDataService
        {
            get { return _associatedDevice.MetadataClient; }
        }

        /// <summary>Files up to this size are copied directly (5 MB, the copy command's own threshold).</summary>
        public long SmallFileCopyThreshold
        {
            get { return 5L * 1024 * 1024; }
        }

        public bool IsSdCardPresent
        {
            get { return Drives.Any(drive => !drive.Internal); }
        }

        /// <summary>Opens the device's drives unless they are open; true when they are.</summary>
        public bool TryInitializeDrives()
        {
            return Connect() || IsTransportAvailable;
        }

        public IGallaViaDriveInfo CurrentDrive
        {
            get
            {
                return _currentDrive;
            }
            set
            {
                _currentDrive = value;
                // A content store counts as not internal here, so choosing the playbook media
                // store never records a preference for the internal drive. A null value throws
                // here, after the field has already been assigned.
                _settings.IsInternalPreferred = value.Internal && !value.IsContentStore;
                // Changing the drive saves settings for every known drive, not only the selected
                // one.
                SaveSettingsIfChanged();
            }
        }

        /// <summary>
        /// Refresh the list of drives.
        /// </summary>
        public void RefreshDriveInfo(bool isDftpMode, object token)
        {
            lock (_drivesLock)
            {
                if (!IsDisposed)
                {
                    // Refresh may run only once per instance. A second call throws, because
                    // neither list is ever cleared.
                    Validate.AssertIsTrue<InvalidOperationException>(_drives.Count == 0);
                    Validate.AssertIsTrue<InvalidOperationException>(_failedDrives.Count == 0);
                    IEnumerable<IMassStorageVolume> mediaVolumes = _associatedDevice.MassStorageVolumes;
                    if (mediaVolumes != null)
                    {
                        // The playbook media content should always be stored on the internal drive. 
                        // Form the drive representation for the complete media store.
                        IMassStorageVolume playbookMediaStore = null;
                        List<IMassStorageVolume> playbookDiscretePlugins = new List<IMassStorageVolume>();

                        foreach (IMassStorageVolume volume in mediaVolumes)
                        {
                            // We want to show drives which are mounted or only in DFTP mode the ones which reported
                            // an error in communication with the device when calling IsMounted. We want this check
                            // for end user advising purposes.
                            // That is the reason GallaVia Media Sync will never show "no GallaVia found message"
                            // while, for instance, GallaVia is connected and mode switching does not work.
                            if (volume.Type == MassStorageVolumeType.Internal ||
                                (volume.IsMounted && volume.EnableErrorCode == FileSystemDetailedErrorCode.Success) ||
                                (isDftpMode && !volume.IsMounted))
                            {
                                // This drive info applies to a GallaVia Playbook that mounts over wireless/bluetooth.
                                // What it means is that the content store of playbook has different modes on the playbook 
                                // which even affect the paths on the drive. Depending on the mode the store found either
                                // at root, under content or under settings.
                                if (volume.TransportType == MassStorageVolumeTransportType.Network)
                                {
                                    switch (volume.ContentType)
                                    {
                                        case MassStorageVolumeContentType.ContentMediaStore:
                                            playbookMediaStore = volume;
                                            break;
                                        case MassStorageVolumeContentType.PluginDiscrete:
                                            playbookDiscretePlugins.Add(volume);
                                            break;
                                    }
                                }
                                else
                                {
                                    IInterruptibleFileSystem fileSystem = null;
                                    // The internal volume is always opened over DFTP, even outside
                                    // DFTP mode.
                                    bool isDFtpRequired = isDftpMode || volume.Type == MassStorageVolumeType.Internal;

                                    if (isDFtpRequired)
                                    {
                                        fileSystem = RequestFileSystem(volume, MassStorageVolumeAccessMode.DftpReadWrite, token);

                                        // An internal volume that cannot be opened over DFTP is
                                        // skipped completely, not recorded as a failed drive.
                                        if (fileSystem == null)
                                        {
                                            // If no DFTP capibility and not internal drive, don't use it.
                                            continue;
                                        }
                                    }

                                    var destinationType = MediaDestinations.GetDestinationType(volume.Type, volume.TransportType);
                                    var mediaPaths = GetMediaPaths(destinationType, volume, null, isDFtpRequired);

                                    var gallaViaDriveInfo = CreateDriveInfo(mediaPaths, destinationType,
                                                                              fileSystem,
                                                                              volume.Type == MassStorageVolumeType.Internal);
                                    // Drives are appended in volume enumeration order.
                                    // GetPreferredDrive relies on that order.
                                    TryAddGallaViaDriveInfo(gallaViaDriveInfo);

                                    // Network volumes that match neither content type are ignored
                                    // without a trace.
                                    continue;
                                }
                            }
                        }

                        // The playbook media content should always be stored on the internal drive. 
                        // Form the drive representation for the complete media store.
                        if (playbookMediaStore != null)
                        {
                            var volumePath = PlaybookFileSystem.CreatePlaybookPath(playbookMediaStore.NetworkPath);
                            // The playbook paths must be registered with the Win32 factory before
                            // any drive info is created on them, because drive creation checks
                            // state and upgrades files through these paths.
                            Win32FileSystemFactory.Instance.Register(new PlaybookFileSystem(playbookMediaStore.NetworkPath), volumePath);

                            // Then format the plugin discrete drives.
                            foreach (var plugin in playbookDiscretePlugins)
                            {
                                var pluginVolumePath = PlaybookFileSystem.CreatePlaybookPath(plugin.NetworkPath);
                                Win32FileSystemFactory.Instance.Register(new PlaybookFileSystem(plugin.NetworkPath), pluginVolumePath);
                                MediaPaths pluginMediaPaths = GetPlaybookMediaPaths(pluginVolumePath, volumePath);

                                // Discrete plugins only have media paths.
                                var pluginInfo = CreateDriveInfo(pluginMediaPaths, MediaDestinationType.DeviceNetwork, null, false);

                                TryAddGallaViaDriveInfo(pluginInfo);
                            }
                        }
                    }
                }

                // This also runs after the instance is disposed. In that case the lists are empty,
                // so nothing is selected.
                if (_drives.Count > 0)
                {
                    // Assigning through the property, rather than the field, also saves settings
                    // straight away.
                    CurrentDrive = GetPreferredDrive();
                }
            }
        }

        /// <summary>
        /// Returns the first drive whose internal flag matches the saved preference. Otherwise it
        /// returns the last drive seen. It returns null only when there are no drives. Example:
        /// with the preference set to internal and drives [SD, SD], the second SD drive is
        /// returned.
        /// </summary>
        private GallaViaDriveInfo GetPreferredDrive()
        {
            GallaViaDriveInfo fallback = null;

            var isInternalPreferred = Settings.IsInternalPreferred;

            foreach (GallaViaDriveInfo drive in _drives)
            {
                if ((isInternalPreferred && drive.Internal) ||
                    (!isInternalPreferred && !drive.Internal))
                {
                    return drive;
                }

                fallback = drive;
            }

            return fallback;
        }

        /// <summary>
        /// Any non-enabled drive goes to the failed list. That list is only kept so the drive can
        /// be disposed.
        /// </summary>
        private bool TryAddGallaViaDriveInfo(GallaViaDriveInfo driveInfo)
        {
            if (driveInfo.State == GallaViaDriveState.Enabled)
            {
                _drives.Add(driveInfo);
                return true;
            }

            _failedDrives.Add(driveInfo);
            return false;
        }

        private string GetVolumePath(IMassStorageVolume volume, bool isDftp)
        {
            // The DFTP path takes precedence over the network path and the local path.
            if (isDftp)
            {
                return volume.DftpPath;
            }

            if (volume.TransportType == MassStorageVolumeTransportType.Network)
            {
                return volume.NetworkPath;
            }

            return volume.LocalPath;
        }

        private IInterruptibleFileSystem RequestFileSystem(IMassStorageVolume volume, MassStorageVolumeAccessMode mode, object token)
        {
            // Only DFTP read-write is supported, because the registration below uses the DFTP
            // path.
            Validate.AssertIsTrue<InvalidOperationException>(mode == MassStorageVolumeAccessMode.DftpReadWrite);

            IInterruptibleFileSystem fileSystem = null;
            try
            {
                fileSystem = _associatedDevice.RequestInterruptibleFileSystem(token, volume, mode);

                if (fileSystem != null && mode == MassStorageVolumeAccessMode.DftpReadWrite)
                {
                    // The DFTP factory must know the file system under its DFTP path before paths
                    // built from it are used.
                    DftpFileSystemFactory.Instance.Register(fileSystem, volume.DftpPath);
                }
            }
            catch(FileSystemException exception)
            {
                // File system and connection failures give a null result, so the caller skips the
                // volume. Any other exception propagates out of the refresh.
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }
            catch(DeviceConnectionException deviceException)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(deviceException, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }

            return fileSystem;
        }

        private MediaPaths GetPlaybookMediaPaths(string volume, string settingsVolume)
        {
            IFolderPath rootPath = new FolderPath(volume);
            IFolderPath settingsPath = new FolderPath(settingsVolume);

            // The media root is the plugin volume, and settings live on the playbook media store
            // volume.
            return new MediaPaths(rootPath, settingsPath, MediaDestinationType.DeviceNetwork);
        }

        /// <summary>
        /// The settings volume argument is not used. The media root doubles as the settings
        /// location.
        /// </summary>
        private MediaPaths GetMediaPaths(MediaDestinationType destinationType, IMassStorageVolume mediaVolume, IMassStorageVolume settingsVolume, bool isDftp)
        {
            string volumePathForMedia = GetVolumePath(mediaVolume, isDftp);
            IFolderPath mediaRootPath = new FolderPath(volumePathForMedia);
            return new MediaPaths(mediaRootPath, destinationType);
        }

        private GallaViaDriveInfo CreateDriveInfo(MediaPaths mediaPaths, MediaDestinationType destinationType, IInterruptibleFileSystem fileSystem, bool isContentStore)
        {
            var isInternal = MediaDestinations.IsDeviceInternal(destinationType);
            // Capacity is only known for internal or network destinations. Other drives get 0.
            var capacity = isInternal ? _associatedDevice.Characteristics.InternalDrive.InternalCapacity : 0;

            GallaViaDriveInfo driveInfo = new GallaViaDriveInfo(mediaPaths, isInternal, 
                                                    _associatedDevice.PIN, isContentStore, fileSystem, 
                                                    capacity);

            // Drives that are not ready skip the settings and library id upgrade, so their files
            // are never touched.
            if (driveInfo.State != GallaViaDriveState.Enabled)
            {
                return driveInfo;
            }
            
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Verified drive is ready (" + mediaPaths.MediaVolumeRootPath + ").");

            IDeviceCharacteristics deviceCharacteristics = _associatedDevice.Characteristics;

            driveInfo.MinimumReservedSpace = isInternal ? deviceCharacteristics.InternalDrive.MinimumReservedSpace : deviceCharacteristics.SdCard.MinimumReservedSpace;
            driveInfo.RequiresBbThumbsDriveDb = deviceCharacteristics.BbThumbDbRequired;
            driveInfo.RequiresBbThumbsTimeZoneOffset = driveInfo.Internal ? deviceCharacteristics.BbThumbTimeOffsetRequiredInternal : deviceCharacteristics.BbThumbTimeOffsetRequiredExternal;

            //upgrade 6.0.1 to 6.0.2
            try
            {
                var libraryIdVersionManager = new LibraryIdVersionManager();
                libraryIdVersionManager.UpgradeTransactionFiles(driveInfo.MediaPaths.SettingsPath);
                libraryIdVersionManager.UpgradeDeviceTransactionFiles(Pin);
                UpgradeLibraryIdInSettingsFile(driveInfo);    
            }            
            catch (System.IO.IOException exc)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                driveInfo.State = GallaViaDriveState.AccessDeniedToDrive;
            }


            LogFinalDriveState(mediaPaths.MediaVolumeRootPath, driveInfo);

            return driveInfo;
        }

        private void UpgradeLibraryIdInSettingsFile(GallaViaDriveInfo bbDriveInfo)
        {
            // Only an id matching the old desktop id, ignoring case, is replaced. Empty ids and
            // ids from other libraries stay as they are.
            var oldLibId = LibraryIdGenerator.GetV602DesktopLibraryId(LibraryIdentifier.GallaViaMedia).ToFileNameString();
            var devLibId = bbDriveInfo.Settings.LibraryId;

            if (!string.IsNullOrEmpty(devLibId))
            {
                // Check whether the LibraryId belongs to the old desktop engine.
                if (devLibId.Equals(oldLibId, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Update the LibraryId with that of the new desktop engine.
                    bbDriveInfo.Settings.LibraryId = LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.GallaViaMedia).ToFileNameString();
                }
            }

        }    	

        private void LogFinalDriveState(IFolderPath driveLetter, GallaViaDriveInfo bbDriveInfo)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Drive state (" + driveLetter + ") - " + (bbDriveInfo.State == GallaViaDriveState.Enabled ? "ENABLED" : "Failed (" + bbDriveInfo.State + ")"));
        }

        /// <summary>
        /// Access to the device settings wrapper object.
        /// </summary>
        public DeviceSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        /// <summary>
        /// Version of the applications on the device.
        /// </summary>
        public VersionInfo JavaAppsVersion
        {
            get
            {
                try
                {
                    return new VersionInfo(_associatedDevice.GallaViaAppsVersion);
                }
                catch(VersionInfoException)
                {
                    return new VersionInfo("6.0.0.0");
                }
            }
        }

        /// <summary>
        /// GallaVia USB vendor ID.
        /// 
        /// Only applies to devices connected via USB.
        /// </summary>
        public uint? VendorId
        {
            get
            {
                return _associatedDevice.VendorID;
            }
        }

        /// <summary>
        /// Device is encrypted.
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                var setting = _associatedDevice.MassStorageFileEncryptionSetting;
                // A null setting gives the default value, which is not Yes, so the null check is
                // redundant but harmless.
                return setting.GetValueOrDefault() == EncryptionState.Yes && setting != null;
            }
        }

        /// <summary>
        /// Supported file encoding, devic configuration, etc.
        /// 
        /// This table is not affected by the SettingsFacade.
        /// </summary>
        public DeviceCapability Capability { get; private set; }

        /// <summary>
        /// Only 6.0 apps can have camera picutre transfer feature on. True for other platforms.
        /// 
        /// If a device does not have this feature, it should (and will) not be allowed to sync from
        /// the device, which means we don't need to worry about "hiding" camera pictures differently
        /// than camera videos, as during sync, the device won't have a chance to push camera pictures
        /// to a PC.
        /// </summary>
        public bool AreCameraPicturesDiscoverable
        {
            get
            {
                return DeviceClass != DeviceClassType.ClassicDevice || JavaAppsVersion.MajorVersion >= 6;
            }
        }

        public bool AreCameraVideosDiscoverable
        {
            get
            {
                return DeviceClass != DeviceClassType.ClassicDevice || JavaAppsVersion.MajorVersion > 7;
            }
        }

        /// <summary>
        /// Enumerate mobile drives.
        /// 
        /// New item added to the collection will be added to the end of the list.
        /// </summary>
        public IEnumerable<IGallaViaDriveInfo> Drives
        {
            get
            {
                // Returns a snapshot copy, so callers can enumerate it while a refresh changes the
                // list.
                IList<IGallaViaDriveInfo> result = new List<IGallaViaDriveInfo>();
                lock (_drivesLock)
                {
                    foreach (IGallaViaDriveInfo drive in _drives)
                    {
                        result.Add(drive);
                    }
                }

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Check if a UNC is on current device. The UNC can be either ContentMedia or ContentSettings.
        /// 
        /// No I/O.
        /// </summary>
        public bool IsPathOnGallaVia(IFullPath path)
        {
            lock (_drivesLock)
            {
                if (DeviceClass == DeviceClassType.ClassicDevice &&
                   Drives.Any(drive => path.RootFolderPath.Equals(drive.RootFolderPathForMedia)))
                {
                    return true;
                }

                if (DeviceClass == DeviceClassType.Playbook)
                {
                    // Paths that the repository cannot resolve count as not on this device.
                    UncPath uncPath = _uncPathRepository.GetUncPath(path.OriginalPath);

                    if (uncPath != null)
                    {
                        foreach (GallaViaDriveInfo drive in Drives)
                        {
                            var rootPath = new FolderPath(uncPath.RootPath);

                            // This is a case-insensitive prefix match against either the media
                            // root or the settings root of any drive.
                            if (rootPath.NativePath.StartsWith(drive.RootFolderPathForMedia.NativePath, StringComparison.OrdinalIgnoreCase) ||
                                rootPath.NativePath.StartsWith(drive.RootFolderPathForSettings.NativePath, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Check if a drive is the device internal drive.
        /// </summary>
        public bool HasInternalDrive()
        {
            lock (_drivesLock)
            {
                foreach (GallaViaDriveInfo drive in _drives)
                {
                    if (drive.Internal)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void SaveSettingsIfChanged()
        {
            lock (_drivesLock)
            {
                // The OS version is stamped before each save, so every save records the current
                // machine OS.
                Settings.OsVersion = SystemEnvironment.Instance.OsVersion;
                Settings.UpdateDrivesWithDeviceSettings();

                foreach (GallaViaDriveInfo drive in _drives)
                {
                    drive.Settings.SaveSettings();
                    drive.Settings.SaveSettingsOnMachine();
                }
            }
        }

        /// <summary>
        /// Device capability is basically a matrix in MITS now. This is the place where all GallaVia specific
        /// file names are defined.
        /// </summary>
        public void CreateDeviceCapabilityTable()
        {
            // A missing screen size becomes 0. The helpers below then pass 0 through as the
            // fallback.
            var height = _associatedDevice.ScreenHeight.HasValue ? (int)_associatedDevice.ScreenHeight.Value : 0;
            var width = _associatedDevice.ScreenWidth.HasValue ? (int)_associatedDevice.ScreenWidth.Value : 0;

            SupportedVideoSettings videoSettings = new SupportedVideoSettings()
                {
                    SupportedDeviceExtensions = _associatedDevice.Characteristics.SupportedVideoExtensions,
                    HighBitrate = _associatedDevice.Characteristics.HighVideoQualityBitrate,
                    LowBitrate = _associatedDevice.Characteristics.LowVideoQualityBitrate,
                    MaxFps = _associatedDevice.Characteristics.MaxVideoFps,
                    TranscodeTargetVideoHeight = GetTranscodeTargetVideoHeight(_associatedDevice.Characteristics.TranscodeTargetVideoHeight, height),
                    TranscodeTargetVideoWidth = GetTranscodeTargetVideoWidth(_associatedDevice.Characteristics.TranscodeTargetVideoWidth, width),
                    MaxSupportedVideoHeight = GetMaxSupportedVideoHeight(_associatedDevice.Characteristics.MaxSupportedVideoHeight, height),
                    MaxSupportedVideoWidth = GetMaxSupportedVideoWidth(_associatedDevice.Characteristics.MaxSupportedVideoWidth, width),
                    SupportedFourCcCodes = _associatedDevice.Characteristics.SupportedFourCcCodes,
                    PreferredEncoder = _associatedDevice.Characteristics.PreferredEncoder,
                    DefaultIsTrancodeEnabled = _associatedDevice.Characteristics.DefaultIsTrancodeEnabled
                };

            SupportedAudioSettings audioSettings = new SupportedAudioSettings()
                {
                    NumberOfAudioChannels = _associatedDevice.Characteristics.NumberOfAudioChannels
                };

            // The rows are scanned from the last to the first, and the first row whose version
            // string is less than or equal to the device version wins. The comparison is an
            // ordinal-ish string compare, not a numeric one, so "10.0" sorts below "6.0". If no
            // row matches, Capability stays unset.
            for (int i = ConstantFileExtensions.SupportedExtensionByVersion.GetLength(0) - 1; i >= 0; i--)
            {
                if (string.Compare(JavaAppsVersion.ToString(), ConstantFileExtensions.SupportedExtensionByVersion[i, 0][0]) >= 0)
                {
                    Capability = new DeviceCapability(
                        ConstantFileExtensions.DrmExtensions, ConstantFileExtensions.SupportedExtensionByVersion[i, 1],
                        Constants.UnsuspportedEncodingsByVersion[i, 1],
                        ConstantFileExtensions.SupportedPictureExtensions, ConstantFileExtensions.SupportedVideoExtensions,
                        videoSettings, audioSettings,
                        height, width, _associatedDevice.Characteristics.IsScreenRotatable, _associatedDevice.Characteristics.DefaultIsTrancodeEnabled, _associatedDevice.Characteristics.IsPictureOptimizationSupported, JavaAppsVersion);
                    return;
                }
            }
        }

        /// <summary>
        /// A value of 0 means unset, and the screen size is used instead.
        /// </summary>
        private static int GetTranscodeTargetVideoHeight(int transcodeTargetVideoHeight, int deviceScreenHeight)
        {
            if (transcodeTargetVideoHeight == 0)
            {
                // if height is not set in the device characteristics file, fallback to the screen height
                return deviceScreenHeight;
            }
            else
            {
                return transcodeTargetVideoHeight;
            }
        }

        private static int GetTranscodeTargetVideoWidth(int transcodeTargetVideoWidth, int deviceScreenWidth)
        {
            if (transcodeTargetVideoWidth == 0)
            {
                // if width is not set in the device characteristics file, fallback to the screen width
                return deviceScreenWidth;
            }
            else
            {
                return transcodeTargetVideoWidth;
            }
        }

        private static int GetMaxSupportedVideoHeight(int maxSupportedVideoHeight, int deviceScreenHeight)
        {
            if (maxSupportedVideoHeight == 0)
            {
                // if height is not set in the device characteristics file, fallback to the screen height
                return deviceScreenHeight;
            }
            else
            {
                return maxSupportedVideoHeight;
            }
        }

        private static int GetMaxSupportedVideoWidth(int maxSupportedVideoWidth, int deviceScreenWidth)
        {
            if (maxSupportedVideoWidth == 0)
            {
                // if width is not set in the device characteristics file, fallback to the screen width
                return deviceScreenWidth;
            }
            else
            {
                return maxSupportedVideoWidth;
            }
        }

        /// <summary>
        /// Equality means the same device object instance. The hash uses PIN, so equal instances
        /// always hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            GallaViaInfo other = obj as GallaViaInfo;

            return other != null && ReferenceEquals(_associatedDevice, other._associatedDevice);
        }

        public override int GetHashCode()
        {
            return (int)_associatedDevice.PIN;
        }

        public static bool operator ==(GallaViaInfo info1, GallaViaInfo info2)
        {
            if (ReferenceEquals(info1, info2))
            {
                return true;
            }

            // Null on the left is equal only to null on the right. That case was already handled
            // by the ReferenceEquals check.
            if (ReferenceEquals(info1, null))
            {
                return false;
            }

            return info1.Equals(info2);
        }

        public static bool operator !=(GallaViaInfo info1, GallaViaInfo info2)
        {
            return !(info1 == info2);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposal takes the same lock as refresh, so drives are never disposed while they are
            // being built.
            lock (_drivesLock)
            {
                if (disposing)
                {
                    foreach (IGallaViaDriveInfo driveInfo in _drives)
                    {
                        driveInfo.Dispose();
                    }

                    foreach (IGallaViaDriveInfo failedDriveInfo in _failedDrives)
                    {
                        failedDriveInfo.Dispose();
                    }
                }

                base.Dispose(disposing);
            }
        }

        #region Detection of WMS version

        /// <summary>
        /// Load information about the device: version of modules such as WMS, etc.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="token"></param>
        /// <param name="unityContainer"></param>
        public void LoadDeviceAppInfo(IDevice device, object token, IUnityContainer unityContainer)
        {
            ILoaderClient loaderClient = null;

            try
            {
                // Only classic devices that are enabled for WMS in the registry are queried.
                if ((device.DeviceClass != DeviceClassType.ClassicDevice) ||
                    RegistryManagerMediaSync.IsDeviceEnabledForWms(device.PIN.ToString("X8")) == false)
                {
                    return;
                }

                if (_haveWmsVersionInfo)
                {
                    return;
                }

                // The flag is set before the check and is not synchronized, so a concurrent caller
                // may still slip through. Failures also leave it set, so there is no retry for
                // this instance.
                _haveWmsVersionInfo = true; // We're either about to check for WMS version, or another thread is currently doing this, no need to check both.

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "Checking for WMS version on device.");

                var deviceSetting = SimpleConfiguration.GetDeviceSetting(unityContainer, "Media", device.PIN.ToString(), MediaConfiguration.WifiMusicSyncVersion, String.Empty);

                // A version that is already stored is kept, so the device is queried once per PIN
                // across sessions.
                if (!string.IsNullOrEmpty(deviceSetting))
                {
                    return;
                }

                string version = "0.0.0.0";

                // Connect to device and get module versions.
                loaderClient = device.CreateLoaderClient(token, new NullLoaderClientEventHandler());
                if (loaderClient.ConnectDevice())
                {
                    IAppUpdateSummary appUpdateSummary = loaderClient.GetAppUpdateSummary(false, true, false, false);
                    if (appUpdateSummary != null)
                    {
                        foreach (IAppInfo appInfo in appUpdateSummary.Applications)
                        {
                            if (appInfo.ID == "net_torrora_mediasync")
                            {
                                if (string.IsNullOrEmpty(appInfo.DeviceVersion))
                                {
                                    break;
                                }

                                version = appInfo.DeviceVersion;
                                break;
                            }
                        }
                    }

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "Done checking for WMS version on device.");
                }

                SimpleConfiguration.CommitDeviceSetting(unityContainer, "Media", device.PIN.ToString(), MediaConfiguration.WifiMusicSyncVersion, version);
            }
            catch (Exception)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG,
                                                 "Unable to get the modules from the device.  It may have been disconnected.");
            }
            finally
            {
                if (loaderClient != null)
                {
                    loaderClient.DisconnectDevice();
                    loaderClient.Dispose();
                }
            }
        }

        /// <summary>
        /// This handler ignores all loader events, answers message boxes with 0 and allows
        /// overwrites without asking.
        /// </summary>
        private class NullLoaderClientEventHandler : ILoaderClientEventHandler
        {
            public void OnOperationBegin(string operationDescription)
            {
            }

            public void OnOperationEnd(string operationDescription)
            {
            }

            public void OnOperationError(string errorDescription)
            {
            }

            public void OnCancelStateChange(bool cancellable)
            {
            }

            public void OnTaskUpdate(ITaskUpdateSummary taskSummary)
            {
            }

            public void OnProgressUpdate(IProgressUpdateSummary progressDetails)
            {
            }

            public uint OnDisplayMessageBox(string title, string message, uint type)
            {
                return 0;
            }

            public LoaderClientEventPromptResult OnFileOverwritePrompt(CalneVio.Services.Device.BackupRestore.IMediaCardFileInformation file1,
                                                                       CalneVio.Services.Device.BackupRestore.IMediaCardFileInformation file2)
            {
                return LoaderClientEventPromptResult.Yes;
            }
        }

        #endregion
    }
}
