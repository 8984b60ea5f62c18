using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Storage;
using CalneVio.Common.Exceptions;
using CalneVio.Common.Storage;
using Torrora.Media.Device;

namespace Torrora.Media.Device
{
    /// <summary>
    /// This class contains all the useful information about the drives of the GallaVia device
    /// </summary>
    public class GallaViaDriveInfo : DisposableBase, IGallaViaDriveInfo
    {
        /// <summary>
        /// Event to notify information about drive changed, like space change
        /// </summary>
        public event EventHandler DriveInfoChanged;

        private readonly uint _devicePin;
        private readonly bool _isInternal;
        private readonly IMediaPaths _mediaPaths;
        private readonly object _driveSpaceWatcherLock = new object();
        private DriveSpaceWatcher _driveSpaceWatcher;
        private DriveSettings _settings;
        private DriveSpaceInfo _space;
        private GallaViaDriveState _state;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GallaViaDriveInfo"/> class.
        /// </summary>
        /// <param name="mediaPaths">Raw Media path for drive being constructed.</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        /// <param name="devicePin">The device pin.</param>
        /// <param name="isContentStore">if set to <c>true</c> [is content store].</param>
        /// <param name="fileSystem">The <see cref="IInterruptibleFileSystem"/> interruptible file system.</param>
        /// <param name="internalCapacity">The internal capacity set by device service if this is content store.</param>
        public GallaViaDriveInfo(IMediaPaths mediaPaths, bool isInternal, uint devicePin, bool isContentStore, IInterruptibleFileSystem fileSystem, long internalCapacity)
        {
            // The drive starts Enabled, and each check below may move it to a failure state; later
            // steps run only while it is still Enabled.
            this._state = GallaViaDriveState.Enabled;
            this._isInternal = isInternal;
            this._devicePin = devicePin;
            this._mediaPaths = mediaPaths;

            this.IsContentStore = isContentStore;
            this._settings = new DriveSettings(this._mediaPaths.MusicSettingsFile, this._devicePin, this._isInternal);
            // The file system must be set before SetEncryptionState and SubscribeToEvents, which
            // both read it.
            this._fileSystem = fileSystem;

            // Space is set up first so that the settings defaults, which read Capacity, have
            // values to work from.
            this.InitializeDriveSpace(internalCapacity);
            // A fixed drive is marked invalid here, which also makes LoadSettings and
            // SetEncryptionState skip their work.
            this.VerifyDrivesNotFixed();
            this.VerifyAccessToMediaPaths();
            this.LoadSettings();
            this.SetEncryptionState();
            this.SubscribeToEvents();
        }

        /// <summary>
        /// Initializes the drive space.
        /// </summary>
        /// <param name="internalCapacity">The internal capacity.</param>
        private void InitializeDriveSpace(long internalCapacity)
        {
            try
            {
                IFileVolume rootVolumeOfMedia = this.RootFolderPathForMedia.Volume;
                this._space = new DriveSpaceInfo(rootVolumeOfMedia, internalCapacity);
                // The watcher starts while State is still Enabled; a later failure state pauses it
                // through the State setter.
                this.EnableDriveSpaceWatcher(true);
            }
            catch (DriveNotReadyException drNotReadyEx)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(drNotReadyEx, LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                // When space cannot be read, _space stays null, so FreeSpace and Capacity would
                // throw on this drive.
                State = GallaViaDriveState.MissingOrDisabledSdcard;
            }
        }

        /// <summary>
        /// Validates that this particular drive has at least one of its desired paths on a drive that is neither removable nor fixed.
        /// </summary>
        private void VerifyDrivesNotFixed()
        {
            try
            {
                IFileVolume volumeForMedia = this.RootFolderPathForMedia.Volume;
                IFileVolume volumeForSettings = this.RootFolderPathForSettings.Volume;
                // The settings volume is tested only when it differs from the media volume, which
                // avoids checking one volume twice.
                if (volumeForMedia.IsFixed() || (volumeForMedia != volumeForSettings && volumeForSettings.IsFixed()))
                {                
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DEVICE_CONNECT_ERROR, new[] { "GallaViaDriveInfo fixed drives disallowed." });
                    this.State = GallaViaDriveState.InvalidDriveLocation;
                }
            }
            catch (DriveNotReadyException drNotReadyEx)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(drNotReadyEx, LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                this.State = GallaViaDriveState.MissingOrDisabledSdcard;
            }
        }

        /// <summary>
        /// Validates that this particular drive has access to the paths we need.
        /// </summary>
        private void VerifyAccessToMediaPaths()
        {
            try
            {
                this._mediaPaths.EnsureRootPathsExist();
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                // Any failure to create the root paths makes the drive unusable, and the watcher
                // is paused through the State setter.
                this.State = GallaViaDriveState.AccessDeniedToDrive;
            }
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        private void LoadSettings()
        {
            if (this.State == GallaViaDriveState.Enabled)
            {
                // An encrypted settings file is left untouched, and settings are held only in
                // memory so nothing is written back to it.
                if (this._mediaPaths.IsSettingsFileEncryptedAndInaccessible())
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DEVICE_CONNECT_ERROR, new[] { "Settings file is encrypted" });
                    this._settings.MarkInMemoryOnly();
                    this.IsContentEncryptedAndInaccessible = true;
                    // State stays Enabled in this case, so the encryption flags are still read
                    // afterwards.
                    return;
                }

                try
                {
                    this._settings.LoadSettings();
                    // Folder names are chosen before defaults are applied, and both need the file
                    // loaded first.
                    this.SetLocalizedSettings();
                    this.SetDefaultsIfRequired();
                }
                catch (Exception ex)
                {
                    this.State = GallaViaDriveState.AccessDeniedToDrive;
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
            }
        }

        /// <summary>
        /// Sets the encryption state of the drive.
        /// </summary>
        private void SetEncryptionState()
        {
            if (this.State == GallaViaDriveState.Enabled)
            {
                try
                {
                    // A file system that does not expose encryption settings leaves both flags
                    // false.
                    var encryptionSettings = this._fileSystem as IEncryptionSettings;
                    if (encryptionSettings != null)
                    {
                        this.IsEncryptionOn = encryptionSettings.IsEncryptionOn;
                        this.IsMediaEncryptionOn = encryptionSettings.IsMediaEncryptionOn;
                    }
                }
                catch (Exception ex)
                {
                    this.State = GallaViaDriveState.AccessDeniedToDrive;
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
            }
        }
        #endregion

        #region Public methods and properties

        /// <summary>
        /// Gets the <see cref="IDriveSpaceInfo"/> space.
        /// </summary>
        public virtual IDriveSpaceInfo Space
        {
            get
            {
                return this._space;
            }
        }

        /// <summary>
        /// Gets the drvie free space.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                return this._space.Free;
            }
        }

        /// <summary>
        /// Gets the drive capacity.
        /// </summary>
        public long Capacity
        {
            get
            {
                return this._space.Capacity;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance of <see cref="GallaViaDriveInfo"/> is internal or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if internal; otherwise, <c>false</c>.
        /// </value>
        public bool Internal
        {
            get
            {
                return this._isInternal;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance of <see cref="GallaViaDriveInfo"/> is content store drive or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if content store drive; otherwise, <c>false</c>.
        /// </value>
        public bool IsContentStore { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the drive is encrypted.
        /// </summary>
        /// <value><c>true</c> if this instance [is encrypted]; otherwise, <c>false</c>.</value>
        public bool IsEncryptionOn { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the media on drives is encrypted.
        /// </summary>
        /// <value><c>true</c> if this instance [is media encrypted]; otherwise, <c>false</c>.</value>
        public bool IsMediaEncryptionOn { get; private set; }

        /// <summary>
        /// Gets and sets the amount of reserved space.
        /// </summary>
        public long ReservedSpace
        {
            get
            {
                // -1 marks a reserved space that was never set; it is replaced by 10% of capacity
                // and stored, for example 1,000,000 bytes on a 10,000,000 byte drive.
                if (this.Settings.ReservedSpace == -1)
                {
                    // This is integer math, so the result is rounded down.
                    long reservedSpace = 10 * this.Capacity / 100;
                    this.Settings.ReservedSpace = reservedSpace;
                    return reservedSpace;
                }

                return this.Settings.ReservedSpace;
            }

            set
            {
                var reservedSpace = value;
                // Values below zero or above Capacity are rejected before the minimum is applied.
                Validate.ParamWithinRange(reservedSpace, 0L, this.Capacity, "value");
                // Values below the minimum are raised to it, so the stored value can be larger
                // than the one asked for.
                if (reservedSpace < MinimumReservedSpace)
                {
                    reservedSpace = MinimumReservedSpace;
                }

                // The change event fires only when the stored value really changes.
                if (this.Settings.ReservedSpace != reservedSpace)
                {
                    this.Settings.ReservedSpace = reservedSpace;
                    Eventer.Raise(this, DriveInfoChanged);
                }
            }
        }

        /// <summary>
        /// Gets and sets the minimum amount of reserved space for this drive, that is the minimum needed to sync the data partition.
        /// </summary>
        public long MinimumReservedSpace { get; set; }

        /// <summary>
        /// Gets and sets DriveSettings collection of this drive.
        /// </summary>
        public virtual DriveSettings Settings
        {
            get
            {
                return this._settings;
            }

            set
            {
                this._settings = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [settings complete].
        /// </summary>
        /// <value><c>true</c> if [settings complete]; otherwise, <c>false</c>.</value>
        public bool SettingsComplete
        {
            get
            {
                return this.Settings.IsComplete;
            }
        }

        /// <summary>
        /// Gets a MediaPaths object which contains relevant drive paths.
        /// </summary>
        public IMediaPaths MediaPaths
        {
            get
            {
                return this._mediaPaths;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether bbThumbs needs to be given a drive db.
        /// </summary>
        public bool RequiresBbThumbsDriveDb { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether bbThumbs needs to be given a time zone offset.
        /// </summary>
        public bool RequiresBbThumbsTimeZoneOffset { get; set; }

        /// <summary>
        /// Gets the root folder path of the media. 
        /// </summary>
        public IFolderPath RootFolderPathForMedia
        {
            get
            {
                return this._mediaPaths.MediaVolumeRootPath;
            }
        }

        /// <summary>
        /// Gets the root folder path of the settings. 
        /// </summary>
        public IFolderPath RootFolderPathForSettings
        {
            get
            {
                return this._mediaPaths.SettingsVolumeRootPath;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this drive is encrypted and inacessible.
        /// </summary>
        public bool IsContentEncryptedAndInaccessible { get; private set; }

        /// <summary>
        /// Gets and sets the current state of this drive.
        /// </summary>
        public GallaViaDriveState State
        {
            get
            {
                return this._state;
            }

            set
            {
                // Any state other than Enabled pauses the watcher; going back to Enabled does not
                // resume it.
                if (value != GallaViaDriveState.Enabled)
                {
                    this.EnableDriveSpaceWatcher(false);
                }

                this._state = value;
            }
        }

       /// <summary>
        /// Gets a value indicating whether the drive is ready.
        /// </summary>
        /// <value><c>true</c> if is ready; otherwise, <c>false</c>.</value>
        public bool IsReady
        {
            get
            {
                // A disabled drive is never ready, whatever its volumes say.
                if (this.State != GallaViaDriveState.Enabled)
                {
                    return false;
                }

                IFileVolume volumeForMedia;
                IFileVolume volumeForSettings;
                try
                {
                    volumeForMedia = this.RootFolderPathForMedia.Volume;
                    volumeForSettings = this.RootFolderPathForSettings.Volume;
                }
                catch (DriveNotReadyException)
                {
                    // A volume that cannot be reached yet means the drive is not ready, not an
                    // error.
                    return false;
                }

                if (volumeForMedia.IsReady())
                {
                    // When both paths share a volume, that volume is checked only once.
                    return volumeForMedia == volumeForSettings || volumeForSettings.IsReady();
                }

                return false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the localized settings.
        /// </summary>
        private void SetLocalizedSettings()
        {
            // The English folder names are kept when those folders already exist on the device, so
            // earlier synced content stays where it is; otherwise the localized names are used.
            var unknownMusicFolder = this._mediaPaths.MusicFolderPath.Combine<IFolderPath>("Unknown");
            var compilationsMusicFolder = this._mediaPaths.MusicFolderPath.Combine<IFolderPath>("Compilations");
            var autofillName = this._mediaPaths.MusicFolderPath.ChildFileWithExtension("Autofill Tracks", "m3u");

            try
            {
                this.Settings.UnknownFolder = unknownMusicFolder.Exists ? "Unknown" : LocalizedResources.Instance.Strings.UnknownFolder;
                this.Settings.CompilationFolder = compilationsMusicFolder.Exists ? "Compilations" : LocalizedResources.Instance.Strings.CompilationsFolder;
                this.Settings.AutofillName = autofillName.Exists ? "Autofill Tracks" : LocalizedResources.Instance.Strings.AutofillName;
            }
            catch (System.IO.IOException)
            {
                // An IO error while probing the folders marks the drive location invalid instead
                // of letting the exception leave.
                this.State = GallaViaDriveState.InvalidDriveLocation;
            }
        }

        /// <summary>
        /// Requests the drives for update information again.
        /// </summary>
        public void RefreshAfterMediaDeletion()
        {
            this.VerifyAccessToMediaPaths();
            // Always notify, because a deletion should show up even when the freed space is small.
            this.UpdateDriveInfo(SpaceNotifyPolicy.Always);
        }

        /// <summary>
        /// Sets the defaults when not values are previously defined.
        /// </summary>
        private void SetDefaultsIfRequired()
        {
            // Defaults are reapplied when settings are incomplete or the reserve no longer fits
            // the drive, for example after the drive has been swapped for a smaller card.
            if (!this.SettingsComplete || this.ReservedSpace > this.Capacity)
            {
                // Ten percent of capacity goes through the setter, so the range check and the
                // minimum still apply.
                double actual = 10 * this.Capacity / 100d;
                this.ReservedSpace = (long)actual;
            }
        }

        /// <summary>
        /// Enables or disables the drive space watcher.
        /// </summary>
        /// <param name="isEnable">Whether or not the drive watcher should be enabled.</param>
        [ThreadSafe(SynchronizedBy = "_driveSpaceWatcherLock")]
        public void EnableDriveSpaceWatcher(bool isEnable)
        {
            // Paths that cannot be watched get no watcher at all, for enabling and pausing alike.
            if (!this.RootFolderPathForMedia.IsWatchablePath())
            {
                return;
            }

            lock (this._driveSpaceWatcherLock)
            {
                if (isEnable && this.State == GallaViaDriveState.Enabled)
                {
                    // A watcher that was disposed elsewhere is replaced rather than reused.
                    if (this._driveSpaceWatcher == null || this._driveSpaceWatcher.IsDisposed)
                    {
                        // The watcher is made and hooked up before it is stored, so other threads
                        // never see a half-built one.
                        var watcher = new DriveSpaceWatcher(this.RootFolderPathForMedia, -1, 5000);
                        watcher.DriveSpaceWatcherEvent += this.OnDriveSpaceWatcherEvent;
                        watcher.CreateWatcher();
                        this._driveSpaceWatcher = watcher;
                    }

                    this._driveSpaceWatcher.Resume();
                }

                if (!isEnable && this._driveSpaceWatcher != null)
                {
                    try
                    {
                        this._driveSpaceWatcher.Pause();
                    }
                    catch (ObjectDisposedException)
                    {
                        this._driveSpaceWatcher = null;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [drive space watcher event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnDriveSpaceWatcherEvent(object sender, EventArgs e)
        {
            // Watcher ticks notify only on significant change, which avoids a flood of events.
            this.UpdateDriveInfo(SpaceNotifyPolicy.OnSignificantChange);
        }

        /// <summary>
        /// Calls UpdateDriveInfo on the SpaceInfo object to refresh the drive info if the SpaceInfo object is not null.
        /// </summary>
        /// <param name="policy">.The notify policy for space change.</param>
        public void UpdateDriveInfo(SpaceNotifyPolicy policy)
        {
            // _space is null when the drive was not ready at construction, and then refreshing
            // does nothing.
            if (this._space != null)
            {
                this._space.Refresh(policy);
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0} drive ({1} bytes)", this.Internal ? "Internal" : "External", this.Capacity);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {

            var otherDrive = obj as GallaViaDriveInfo;
            // Two drives are equal when they share a media root, whatever their other state, and
            // GetHashCode uses the same key.
            return otherDrive != null && this.RootFolderPathForMedia.Equals(otherDrive.RootFolderPathForMedia);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return this.RootFolderPathForMedia.GetHashCode();
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Subscribes to required events
        /// </summary>
        private void SubscribeToEvents()
        {
            if (this._fileSystem != null)
            {
                this._fileSystem.FileSystemInterrputEvent += new FileSystemInterrputEvent(this.OnFileSystemInterruptedEvent);
            }

            if (this._space != null)
            {
                this._space.SpaceChanged += this.OnSpaceChangedHandler;
            }
        }

        /// <summary>
        /// Unsubscribe from the events.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (this._fileSystem != null)
            {
                // A new delegate on the same target and method still removes the handler added in
                // SubscribeToEvents.
                this._fileSystem.FileSystemInterrputEvent -= new FileSystemInterrputEvent(this.OnFileSystemInterruptedEvent);
            }

            if (this._space != null)
            {
                this._space.SpaceChanged -= this.OnSpaceChangedHandler;
            }
        }

        /// <summary>
        /// Called when space has changed.
        /// </summary>
        /// <param name="e">Event arguments</param>
        /// <param name="args">Event arguments</param>
        private void OnSpaceChangedHandler(object e, EventArgs args)
        {
            Eventer.Raise(this, this.DriveInfoChanged);
        }

        /// <summary>
        /// Called when there is a interrupt in file system events.
        /// </summary>
        /// <param name="sender">Event e</param>
        /// <param name="e">Event arguments.</param>
        private void OnFileSystemInterruptedEvent(IInterruptibleFileSystem sender, InterruptibleFileSystemEventData e)
        {
            // The file system is passed on as sender, not this drive.
            Eventer.Raise(sender, this.DriveInterruption, e);
        }
        #endregion

        #region Dispose Pattern

        /// <summary>
        /// Occurs when [drive interruption].
        /// </summary>
        public event EventHandler<InterruptibleFileSystemEventData> DriveInterruption;
        private IInterruptibleFileSystem _fileSystem;

        /// <summary>
        /// Performs the actual release of managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the resources should be released because the object is getting disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose drive space watcher
                if (this._driveSpaceWatcher != null)
                {
                    // The handler is detached before disposal so a late tick cannot reach this
                    // half-disposed object.
                    this._driveSpaceWatcher.DriveSpaceWatcherEvent -= this.OnDriveSpaceWatcherEvent;
                    this._driveSpaceWatcher.Dispose();
                    this._driveSpaceWatcher = null;
                }

                this.UnsubscribeFromEvents();

                // Dispose file system
                if (this._fileSystem != null)
                {
                    // This drive owns the file system passed to its constructor and disposes it
                    // here.
                    this._fileSystem.Dispose();
                    this._fileSystem = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
