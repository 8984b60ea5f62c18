/*
 * Holds the settings changes behind one media refresh and works out, once, which refreshes they
 * call for. The constructor stores the raw change flags, then compares the drive chosen in the UI
 * with the one the API reports. A drive change forces the music, picture sync and video sync
 * refreshes. A quality change forces the matching sync refresh, and an import path or camera-only
 * change forces the matching import refresh. Every result is fixed after construction and exposed
 * through read-only properties.
 */
using Torrora.Media.Device;
using Torrora.Media.Music;

namespace Torrora.Media.Sync
{
    public class RefreshControllerArgs
    {
        private readonly bool _isCameraOnlyPicturesChanged;
        private readonly bool _isCameraOnlyVideosChanged;
        private readonly IGallaViaDriveInfo _currentUiDriveSelection;
        private readonly MediaSource _musicSource;
        private readonly bool _pictureQualityChanged;
        private readonly bool _pictureImportPathChanged;
        private readonly bool _videoQualityChanged;
        private readonly bool _videoImportPathChanged;
        /// <summary>
        /// _syncDeviceWithDesktopForRemote is assigned in the constructor, and the other flags from
        /// here down are written by SetDependentBooleans. None of them changes after construction.
        /// </summary>
        private bool _isDriveChanged;
        private bool _isMusicRefreshRequired;
        private bool _isPictureSyncRefreshRequired;
        private bool _isPictureImportRefreshRequired;
        private bool _isVideoSyncRefreshRequired;
        private bool _isVideoImportRefreshRequired;
        private bool _syncDeviceWithDesktopForRemote;

        public RefreshControllerArgs(
            IGallaViaDriveInfo currentUiDriveSelection,
            IGallaViaDriveInfo currentApiDriveSelection,
            MediaSource musicSource,
            bool pictureQualityChanged,
            bool pictureImportPathChanged,
            bool videoQualityChanged,
            bool videoImportPathChanged,
            bool syncDeviceWithDesktopForRemote,
            bool isCameraOnlyPicturesChanged,
            bool isCameraOnlyVideosChanged)
        {
            _currentUiDriveSelection = currentUiDriveSelection;
            _musicSource = musicSource;
            _pictureQualityChanged = pictureQualityChanged;
            _pictureImportPathChanged = pictureImportPathChanged;
            _videoQualityChanged = videoQualityChanged;
            _videoImportPathChanged = videoImportPathChanged;
            _syncDeviceWithDesktopForRemote = syncDeviceWithDesktopForRemote;
            _isCameraOnlyPicturesChanged = isCameraOnlyPicturesChanged;
            _isCameraOnlyVideosChanged = isCameraOnlyVideosChanged;

            // Must come last, because the derived flags read the quality, import path and
            // camera-only fields assigned above; run earlier, it would see them all as false.
            SetDependentBooleans(currentApiDriveSelection);
        }

        /// <summary>
        /// The media module's (CalneVio.Media) form, used when the video optimisation setting changes: updating the
        /// source data source is carried by the picture and video sync refreshes.
        /// </summary>
        public RefreshControllerArgs(IGallaViaDriveInfo currentUiDriveSelection, IGallaViaDriveInfo currentApiDriveSelection,
            MediaSource musicSource, bool refreshDestination, bool refreshMounts, bool updateSourceDataSource, bool isSyncing,
            bool refreshDestinationProviderAlso)
            : this(currentUiDriveSelection, currentApiDriveSelection, musicSource, updateSourceDataSource, false,
                updateSourceDataSource, false, false, false, false)
        {
        }

        private void SetDependentBooleans(IGallaViaDriveInfo apiSelectedDrive)
        {
            _isDriveChanged = IsCurrentDriveChanged(apiSelectedDrive);
            // The music refresh depends on the drive alone.
            _isMusicRefreshRequired = _isDriveChanged;
            // Example: on the same drive with pictureQualityChanged true, picture sync becomes
            // true, while music and video sync stay false unless videoQualityChanged is also true.
            _isPictureSyncRefreshRequired = _isDriveChanged || _pictureQualityChanged;
            // Import refreshes ignore the drive: only an import path change or a camera-only
            // change sets them.
            _isPictureImportRefreshRequired = _pictureImportPathChanged || _isCameraOnlyPicturesChanged;
            _isVideoSyncRefreshRequired = _isDriveChanged || _videoQualityChanged;
            _isVideoImportRefreshRequired = _videoImportPathChanged || _isCameraOnlyVideosChanged;
        }

        private bool IsCurrentDriveChanged(IGallaViaDriveInfo apiSelectedDrive)
        {
            // The operands are interface-typed, so this compares references. A different object
            // that describes the same drive counts as a change, and a null API selection counts as
            // a change even when the UI selection is also null.
            return ((apiSelectedDrive == null) || (apiSelectedDrive != _currentUiDriveSelection));
        }

        public IGallaViaDriveInfo CurrentUiDriveSelection
        {
            get { return _currentUiDriveSelection; }
        }

        public MediaSource MusicSource
        {
            get { return _musicSource; }
        }

        public bool PictureQualityChanged
        {
            get { return _pictureQualityChanged; }
        }

        public bool PictureImportPathChanged
        {
            get { return _pictureImportPathChanged; }
        }

        public bool VideoQualityChanged
        {
            get { return _videoQualityChanged; }
        }

        public bool VideoImportPathChanged
        {
            get { return _videoImportPathChanged; }
        }

        public bool IsDriveChanged
        {
            get { return _isDriveChanged; }
        }

        public bool IsVideoImportRefreshRequired
        {
            get { return _isVideoImportRefreshRequired; }
        }

        public bool IsVideoSyncRefreshRequired
        {
            get { return _isVideoSyncRefreshRequired; }
        }

        public bool IsPictureImportRefreshRequired
        {
            get { return _isPictureImportRefreshRequired; }
        }

        public bool IsPictureSyncRefreshRequired
        {
            get { return _isPictureSyncRefreshRequired; }
        }

        public bool IsMusicRefreshRequired
        {
            get { return _isMusicRefreshRequired; }
        }

        /// <summary>
        /// Passed straight through from syncDeviceWithDesktopForRemote; no other input affects it.
        /// </summary>
        public bool IsRemoteSyncUpdateRequired
        {
            get { return _syncDeviceWithDesktopForRemote; }
        }
    }
}
