/*
 * Holds the media options page state for data binding: import folders, camera-only filters, music
 * source, delete-after-import choice, reserved space, video bitrate and transcoding, picture
 * compression and drive selection, with each setter raising a property-change notification.
 * Commands are assigned from inside the assembly rather than built here. Controller must be set
 * before a drive selection changes, because the SelectedDrive setter hands every real change to
 * it. The constructor fills the fixed delete-after-import choices, creates the two event notifiers
 * and starts with the not-connected status message, while ShowMediaSyncOptions is computed from
 * the current policy set on every read rather than stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.CacheProvider;
using CalneVio.Common.Events;
using CalneVio.Common.Models;
using CalneVio.Common.Policy;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Services.PolicyManager;
using Torrora.Media;
using Torrora.Media.Device;

namespace CalneVio.Media.ViewModel
{
    public class MediaOptionsViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Write-only from outside the class; its getter is private because only the SelectedDrive
        /// setter reads it. It is null until assigned, and a drive change made before assignment
        /// throws NullReferenceException.
        /// </summary>
        internal MediaOptionsController Controller { private get; set; }

        public Visibility ShowMediaSyncOptions
        {
            get
            {
                // Worked cases: policy MediaSync true gives Collapsed, false gives Visible, and no
                // value in the policy set keeps the default true and so gives Visible. The policy
                // manager is resolved and queried on each read and no notification is raised for
                // this property, so the view sees a changed policy only when it reads again.
                bool showSync = true;
                var policySet = MediaSyncApplication.Resolver.Resolve<IPolicyManager>().GetPolicySet();
                var enabled = policySet.GetBoolValue(PolicyItem.MediaSync);
                if (enabled.HasValue)
                    showSync = !enabled.Value;
                return showSync ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so a value set after the view has bound
        /// is not pushed to it.
        /// </summary>
        public string DeviceFriendlyName { get; set; }

        /// <summary>
        /// Set only from inside the assembly and never built here; they stay null until assigned,
        /// and assigning one raises no notification, so a binding that already read the property
        /// does not see a later command.
        /// </summary>
        public ICommand SelectPictureImportFolderCommand { get; internal set; }
        public ICommand ViewPictureImportFolderCommand { get; internal set; }
        public ICommand SelectVideoImportFolderCommand { get; internal set; }
        public ICommand ViewVideoImportFolderCommand { get; internal set; }

        public ICommand SetOptimizePicturesCommand { get; internal set; }

        public ICommand SetVideoBitrateCommand { get; internal set; }
        public ICommand SetVideoTranscodingOnOffCommand { get; internal set; }

        public ICommand DeleteMediaCommand { get; internal set; }
        public ICommand ApplyCommand { get; internal set; }
        public ICommand AutoSyncSettingCommand { get; internal set; }

        /// <summary>
        /// Created only in the constructor; the private setters mean these three collections are
        /// never replaced, so views bind to one instance each.
        /// </summary>
        public ObservableCollection<MediaSource> MusicSources { get; private set; }
        public ObservableCollection<DeleteAfterImportOptions> DeleteAfterImportOptions { get; private set; }
        public ObservableCollection<CommandViewModel<IGallaViaDriveInfo>> Drives { get; private set; }

        public CommandViewModel<IGallaViaDriveInfo> SelectedDrive
        {
            get
            {
                return _selectedDrive;
            }
            set
            {
                // Setting the current value again returns before any notification or controller
                // call, so rebinding the same item does not ask the controller to confirm a
                // change.
                if (_selectedDrive == value)
                {
                    return;
                }
                // The previous value is kept so ConfirmDriveChange receives both the new and the
                // prior selection; the field and the notification change first, so the controller
                // sees the new value already in place.
                var oldValue = _selectedDrive;
                _selectedDrive = value;
                OnPropertyChanged("SelectedDrive");
                Controller.ConfirmDriveChange(_selectedDrive, oldValue);
            }
        }
        private CommandViewModel<IGallaViaDriveInfo> _selectedDrive;

        public DeleteAfterImportOptions DeleteAfterImportOption
        {
            get
            {
                return _deleteAfterImportOption;
            }
            set
            {
                _deleteAfterImportOption = value;
                OnPropertyChanged("DeleteAfterImportOption");
            }
        }
        private DeleteAfterImportOptions _deleteAfterImportOption;

        public MediaSource SelectedMusicSource
        {
            get
            {
                return _selectedMusicSource;
            }
            set
            {
                // Only Itunes, WindowsMedia and None pass; any other MediaSource fails the
                // assertion, typed to InvalidOperationException, before the field or notification
                // changes.
                Validate.AssertIsTrue<InvalidOperationException>(value == MediaSource.Itunes || value == MediaSource.WindowsMedia || value == MediaSource.None);

                _selectedMusicSource = value;
                OnPropertyChanged("SelectedMusicSource");
            }
        }
        private MediaSource _selectedMusicSource;

        public IFolderPath PictureImportFolder
        {
            get
            {
                return _pictureImportFolder;
            }
            set
            {
                _pictureImportFolder = value;
                OnPropertyChanged("PictureImportFolder");
            }
        }
        private IFolderPath _pictureImportFolder;

        public IFolderPath VideoImportFolder
        {
            get
            {
                return _videoImportFolder;
            }
            set
            {
                _videoImportFolder = value;
                OnPropertyChanged("VideoImportFolder");
            }
        }
        private IFolderPath _videoImportFolder;

        public bool IsCameraVideosOnlyVisible
        {
            get
            {
                return _isOnlyCameraVideosVisible;
            }
            set
            {
                // Unlike the two FilterSupported properties, the camera-only flags notify only on
                // a real change, so setting true twice raises one notification.
                if(_isOnlyCameraVideosVisible != value)
                {
                    _isOnlyCameraVideosVisible = value;
                    OnPropertyChanged(IsCameraVideosOnlyVisiblePropertyName);
                }
            }
        }
        private const string IsCameraVideosOnlyVisiblePropertyName = "IsCameraVideosOnlyVisible";

        public bool IsCameraVideosFilterSupported
        {
            get
            {
                return _isCameraVideosFilterSupported;
            }
            set
            {
                _isCameraVideosFilterSupported = value;
                OnPropertyChanged(IsCameraVideosFilterSupportedPropertyName);
            }
        }
        private const string IsCameraVideosFilterSupportedPropertyName = "IsCameraVideosFilterSupported";

        public bool IsCameraPicturesOnlyVisible
        {
            get
            {
                return _isOnlyCameraPicturesVisible;
            }
            set
            {
                if (_isOnlyCameraPicturesVisible != value)
                {
                    _isOnlyCameraPicturesVisible = value;
                    OnPropertyChanged(IsCameraPicturesOnlyVisiblePropertyName);
                }
            }
        }
        private const string IsCameraPicturesOnlyVisiblePropertyName = "IsCameraPicturesOnlyVisible";

        public bool IsCameraPicturesFilterSupported
        {
            get
            {
                return _isCameraPicturesFilterSupported;
            }
            set
            {
                _isCameraPicturesFilterSupported = value;
                OnPropertyChanged(IsCameraPicturesFilterSupportedPropertyName);
            }
        }
        private const string IsCameraPicturesFilterSupportedPropertyName = "IsCameraPicturesFilterSupported";
        
        public bool LaunchiTunesForAlbumArt
        {
            get
            {
                return _launchiTunesForAlbumArt;
            }
            set
            {
                _launchiTunesForAlbumArt = value;
                OnPropertyChanged("LaunchiTunesForAlbumArt");
            }
        }
        private bool _launchiTunesForAlbumArt;

        /// <summary>
        /// Neither setter compares ReservedSpace with MinimumReservedSpace; the two values are
        /// stored and notified independently.
        /// </summary>
        public double ReservedSpace
        {
            get
            {
                return _reservedSpace;
            }
            set
            {
                _reservedSpace = value;
                OnPropertyChanged("ReservedSpace");
            }
        }
        private double _reservedSpace;

        public double MinimumReservedSpace
        {
            get
            {
                return _minReservedSpace;
            }
            set
            {
                _minReservedSpace = value;
                OnPropertyChanged("MinimumReservedSpace");
            }
        }
        private double _minReservedSpace;

        public int VideoBitrate
        {
            get
            {
                return _videoBitrate;
            }
            set
            {
                _videoBitrate = value;
                OnPropertyChanged("VideoBitrate");
            }
        }
        private int _videoBitrate;

        public bool? IsVideoTranscodingOn
        {
            get
            {
                return _isVideoTranscodingOn;
            }
            set
            {
                // Nullable for binding, but null is refused with InvalidOperationException; the
                // property reads null only before its first assignment, since the field starts
                // unset.
                if(!value.HasValue)
                {
                    throw new InvalidOperationException();
                }

                _isVideoTranscodingOn = value;
                OnPropertyChanged("IsVideoTranscodingOn");
            }
        }
        private bool? _isVideoTranscodingOn;

        public bool IsPictureCompressionOn
        {
            get
            {
                return _isPictureCompressionOn;
            }
            set
            {
                _isPictureCompressionOn = value;
                OnPropertyChanged("IsPictureCompressionOn");
            }
        }
        private bool _isPictureCompressionOn;

        public bool IsDeviceOptionsSupported
        {
            get
            {
                return _isDeviceOptionsSupported;
            }
            set
            {
                _isDeviceOptionsSupported = value;
                OnPropertyChanged("IsDeviceOptionsSupported");
            }
        }
        private bool _isDeviceOptionsSupported;

        public bool IsUsbDriveMounted
        {
            get
            {
                return _isUsbDriveMounted;
            }
            set
            {
                _isUsbDriveMounted = value;
                OnPropertyChanged("IsUsbDriveMounted");
            }
        }
        private bool _isUsbDriveMounted;

        public bool AutoSyncOnDeviceConnect
        {
            get
            {
                return _autoSyncOnDeviceConnect;
            }
            set
            {
                _autoSyncOnDeviceConnect = value;
                OnPropertyChanged("AutoSyncOnDeviceConnect");
            }
        }
        private bool _autoSyncOnDeviceConnect;

        public String StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }
        private string _statusMessage;

        /// <summary>
        /// Created once in the constructor and never replaced, so subscribers attach to the same
        /// instance for the view model's life.
        /// </summary>
        public EventNotifier TransientImportFolderWarning { get; private set; }
        public EventNotifier ImportFolderError { get; private set; }

        /// <summary>
        /// Always true; no state of this view model changes the answer.
        /// </summary>
        public bool IsRecyclable
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructor

        public MediaOptionsViewModel()
        {
            MusicSources = new ObservableCollection<MediaSource>();
            // The ViewModel namespace qualifier names the enum type, because inside this class the
            // bare name DeleteAfterImportOptions is this collection property. The list is fixed at
            // these three choices.
            DeleteAfterImportOptions = new ObservableCollection<DeleteAfterImportOptions>()
            {
                ViewModel.DeleteAfterImportOptions.KeepFiles,
                ViewModel.DeleteAfterImportOptions.DeleteFiles,
                ViewModel.DeleteAfterImportOptions.AlwaysPrompt
            };
            Drives = new ObservableCollection<CommandViewModel<IGallaViaDriveInfo>>();

            TransientImportFolderWarning = new EventNotifier();
            ImportFolderError = new EventNotifier();

            // Initial status until something outside the constructor replaces it; the setter
            // raises its notification even here.
            StatusMessage = Language.___DeviceNotConnectedOptionsStatusMessage;

            // Both camera filters start supported, while the camera-only flags keep their false
            // default.
            IsCameraPicturesFilterSupported = true;
            IsCameraVideosFilterSupported = true;
        }

        #endregion
        /// <summary>
        /// Backing fields for the four camera filter properties above; they start false until the
        /// constructor sets the two Supported flags to true.
        /// </summary>
        private bool _isOnlyCameraVideosVisible;
        private bool _isOnlyCameraPicturesVisible;
        private bool _isCameraPicturesFilterSupported;
        private bool _isCameraVideosFilterSupported;
    }
}
