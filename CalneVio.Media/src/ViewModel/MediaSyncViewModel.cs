/*
 * Backs the sync screen for one device pin. It holds four display-wrapper collections (music,
 * photos, videos and documents) and switches between them by the selected media type. Setting
 * SelectedMediaType points the active wrapper set, the library settings view model and a sorted
 * collection view at that type, then raises changes for every text and state property that reads
 * it. A MediaSyncController built with this view model and pin removes relationships and is
 * disposed with it. SyncRelationshipsLoaded marks a media type as loaded when one of its sources
 * reports. Commands open folders in the shell, remove relationships and send the device to the
 * matching library tab.
 */
namespace CalneVio.Media.ViewModel
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    
    using Common;
    using Common.Commands;
    using Common.Resources;
    using Common.Utils;
    using Common.ViewModel;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using Torrora.Media.Sync.SyncEngine;
    using Settings;
    using View;
    
    
    public sealed class MediaSyncViewModel : ApplicationContentViewModel
    {
        
        private readonly IDeviceViewModel _deviceVm;
        
        private readonly uint _pin;
        
        private CollectionView _selectedMediaCollection;
        
        private MediaTypeButton _selectedMediaType;
        
        private SafeObservableCollection<SyncDisplayWrapper> _selectedMediaWrappers;
        
        /// <summary>
        /// Per-type loaded flags are set by SyncRelationshipsLoaded and never cleared here;
        /// SelectedMediaTypeLoaded returns the one for the selected type.
        /// </summary>
        private bool _syncRelationshipsLoadedDoc;
        
        private bool _syncRelationshipsLoadedMusic;
        
        private bool _syncRelationshipsLoadedPhoto;
        
        private bool _syncRelationshipsLoadedVideo;
        
        private DeviceLibrarySettingsViewModel _selectedSettingsViewModel;

        private DeviceSettingsViewModel _deviceSettingsVm;
       
        public ICommand NavigateToLibraryCommand { get;
            private set;
        }
        
        public ICommand OpenInExplorerCommand { get;
            private set;
        }

        
        public ICommand RemoveRelationshipCommand { get;
            private set;
        }
        
        /// <summary>
        /// Unlike the other commands, which InitializeCommands builds, this one is supplied by the
        /// constructor's caller and can be replaced through the public setter.
        /// </summary>
        public CommandBase ResetSyncRelationshipsCommand { get; set; }
        
        private void InitializeCommands()
        {
            OpenInExplorerCommand = new CommandBase(OpenInExplorer);
            RemoveRelationshipCommand = new CommandBase(RemoveSyncRelationship);
            // Ignores its parameter and maps the selected media type to a library tab name, passed
            // with 0u; an undefined media type throws ArgumentOutOfRangeException.
            NavigateToLibraryCommand = new CommandBase(p =>
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        _deviceVm.RequestOperationTabSelection("MediaTab_Music", 0u);
                        break;
                    case MediaTypeButton.Photos:
                        _deviceVm.RequestOperationTabSelection("MediaTab_Picture", 0u);
                        break;
                    case MediaTypeButton.Videos:
                        _deviceVm.RequestOperationTabSelection("MediaTab_Video", 0u);
                        break;
                    case MediaTypeButton.Docs:
                        _deviceVm.RequestOperationTabSelection("MediaTab_Doc", 0u);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        public MediaSyncViewModel(uint pin, IDeviceViewModel deviceVm, DeviceSettingsViewModel deviceSettingViewModel, CommandBase resetCommand)
        {
            _deviceVm = deviceVm;
            _pin = pin;
            _deviceSettingsVm = deviceSettingViewModel;
            // The collections must exist before the SelectedMediaType setter runs, because it
            // reads them and _deviceSettingsVm to choose the active set.
            MusicSyncDisplayWrappers = new SafeObservableCollection<SyncDisplayWrapper>(null, null);
            PhotoSyncDisplayWrappers = new SafeObservableCollection<SyncDisplayWrapper>(null, null);
            VideoSyncDisplayWrappers = new SafeObservableCollection<SyncDisplayWrapper>(null, null);
            DocSyncDisplayWrappers = new SafeObservableCollection<SyncDisplayWrapper>(null, null);
            ResetSyncRelationshipsCommand = resetCommand;
            InitializeCommands();
            // Running the full setter here gives the music collection view its sort order and
            // picks the music settings view model before the view is built.
            SelectedMediaType = MediaTypeButton.Music;
            // The view takes this instance as its data context, so it is created only after the
            // initial selection is in place.
            ViewSource = new MediaSyncView(this);
            // A change to any of the four collections re-raises SelectedMediaHasAnyRelationships,
            // whichever type is selected.
            MusicSyncDisplayWrappers.CollectionChanged += OnDisplayWrappersChanged;
            PhotoSyncDisplayWrappers.CollectionChanged += OnDisplayWrappersChanged;
            VideoSyncDisplayWrappers.CollectionChanged += OnDisplayWrappersChanged;
            DocSyncDisplayWrappers.CollectionChanged += OnDisplayWrappersChanged;
            // The controller is created last, after the collections, commands and view exist.
            Controller = new CalneVio.Media.Controllers.MediaSyncController(this, _pin);
        }
        
        public DeviceLibrarySettingsViewModel SelectedSettingsVm
        {
            get { return _selectedSettingsViewModel; }
            set
            {
                _selectedSettingsViewModel = value;
                OnPropertyChanged("SelectedSettingsVm");
            }
        }

        public CollectionView SelectedMediaCollection
        {
            get { return _selectedMediaCollection; }
            set
            {
                _selectedMediaCollection = value;
                OnPropertyChanged("SelectedMediaCollection");
            }
        }

        /// <summary>
        /// The currently selected Media Type, impacts other attributes in the sync view model (such as the CollectionView, Wrappers, etc).
        /// </summary>
        public MediaTypeButton SelectedMediaType
        {
            get { return _selectedMediaType; }
            set
            {
                // The field is stored first so that the getters notified below read the new type.
                // An undefined value still gets stored before the default case throws.
                _selectedMediaType = value;
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        _selectedMediaWrappers = MusicSyncDisplayWrappers;
                        SelectedSettingsVm = _deviceSettingsVm.MusicLibrary;
                        break;
                    case MediaTypeButton.Photos:
                        _selectedMediaWrappers = PhotoSyncDisplayWrappers;
                        SelectedSettingsVm = _deviceSettingsVm.PicturesLibrary;
                        break;
                    case MediaTypeButton.Videos:
                        _selectedMediaWrappers = VideoSyncDisplayWrappers;
                        SelectedSettingsVm = _deviceSettingsVm.VideosLibrary;
                        break;
                    case MediaTypeButton.Docs:
                        _selectedMediaWrappers = DocSyncDisplayWrappers;
                        SelectedSettingsVm = _deviceSettingsVm.DocsLibrary;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // GetDefaultView returns one shared view per collection, so the sorts are added
                // only the first time a type is selected. For example, selecting Music, then
                // Photos, then Music again leaves Music with two sort descriptions, not four.
                SelectedMediaCollection = (CollectionView)CollectionViewSource.GetDefaultView(_selectedMediaWrappers);
                if (SelectedMediaCollection.SortDescriptions.Count == 0)
                {
                    // Rows are ordered by ItemType first, then by desktop-side item name.
                    SelectedMediaCollection.SortDescriptions.Add(new SortDescription("ItemType", ListSortDirection.Ascending));
                    SelectedMediaCollection.SortDescriptions.Add(new SortDescription("DesktopSideItem", ListSortDirection.Ascending));
                }

                OnPropertyChanged("SelectedMediaType");
                OnPropertyChanged("SelectedMediaTypeLoaded");
                OnPropertyChanged("SelectedMediaHasAnyRelationships");
                UpdateAllText();
            }
        }

        /// <summary>
        /// False until SyncRelationshipsLoaded has been called with a source that belongs to the
        /// selected type.
        /// </summary>
        public bool SelectedMediaTypeLoaded
        {
            get
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        return _syncRelationshipsLoadedMusic;
                    case MediaTypeButton.Photos:
                        return _syncRelationshipsLoadedPhoto;
                    case MediaTypeButton.Videos:
                        return _syncRelationshipsLoadedVideo;
                    case MediaTypeButton.Docs:
                        return _syncRelationshipsLoadedDoc;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public CalneVio.Media.Controllers.MediaSyncController Controller { get; private set; }

        public SafeObservableCollection<SyncDisplayWrapper> MusicSyncDisplayWrappers { get; private set; }
        
        public SafeObservableCollection<SyncDisplayWrapper> PhotoSyncDisplayWrappers { get; private set; }
        
        public SafeObservableCollection<SyncDisplayWrapper> VideoSyncDisplayWrappers { get; private set; }
        
        public SafeObservableCollection<SyncDisplayWrapper> DocSyncDisplayWrappers { get; private set; }
        
        /// <summary>
        /// Each of the four text getters picks a localized string by the selected type;
        /// UpdateAllText re-raises all of them after a selection change.
        /// </summary>
        public string TextNoMediaInSync
        {
            get
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        return Language.___SyncInstructions_NoMusicInSync;
                    case MediaTypeButton.Photos:
                        return Language.___SyncInstructions_NoPicturesInSync;
                    case MediaTypeButton.Videos:
                        return Language.___SyncInstructions_NoVideosInSync;
                    case MediaTypeButton.Docs:
                        return Language.___SyncInstructions_NoDocsInSync;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string TextActionHeading
        {
            get
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        return Language.___MediaSyncActionSectionHeading_Music;
                    case MediaTypeButton.Photos:
                        return Language.___MediaSyncActionSectionHeading_Pictures;
                    case MediaTypeButton.Videos:
                        return Language.___MediaSyncActionSectionHeading_Videos;
                    case MediaTypeButton.Docs:
                        return Language.___MediaSyncActionSectionHeading_Docs;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string TextOpenLibrary
        {
            get
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        return Language.___SyncInstructions_OpenMusicLibrary;
                    case MediaTypeButton.Photos:
                        return Language.___SyncInstructions_OpenPicturesLibrary;
                    case MediaTypeButton.Videos:
                        return Language.___SyncInstructions_OpenVideosLibrary;
                    case MediaTypeButton.Docs:
                        return Language.___SyncInstructions_OpenDocsLibrary;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string TextCurrentlyInSync
        {
            get
            {
                switch (_selectedMediaType)
                {
                    case MediaTypeButton.Music:
                        return Language.___MediaSyncCurrentlyInSync_Music;
                    case MediaTypeButton.Photos:
                        return Language.___MediaSyncCurrentlyInSync_Photos;
                    case MediaTypeButton.Videos:
                        return Language.___MediaSyncCurrentlyInSync_Videos;
                    case MediaTypeButton.Docs:
                        return Language.___MediaSyncCurrentlyInSync_Docs;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Counts only the active collection; its value is re-announced by the SelectedMediaType
        /// setter and whenever any collection changes.
        /// </summary>
        public bool SelectedMediaHasAnyRelationships
        {
            get { return _selectedMediaWrappers.Count > 0; }
        }
        
        private void UpdateAllText()
        {
            OnPropertyChanged("TextNoMediaInSync");
            OnPropertyChanged("TextOpenLibrary");
            OnPropertyChanged("TextActionHeading");
            OnPropertyChanged("TextCurrentlyInSync");
        }
        
        /// <summary>
        /// Fires for all four collections, not only the selected one; bound views re-read the
        /// getter, which looks only at the active set.
        /// </summary>
        private void OnDisplayWrappersChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            OnPropertyChanged("SelectedMediaHasAnyRelationships");
        }
        
        /// <summary>
        /// Only a SyncDisplayWrapper parameter is acted on; anything else is ignored. The cast
        /// throws InvalidCastException if the wrapper holds some other ISyncRelationship.
        /// </summary>
        private void RemoveSyncRelationship(object obj)
        {
            var wrapper = obj as SyncDisplayWrapper;
            if (wrapper != null)
            {
                Controller.RemoveSyncRelationship((SyncRelationship)wrapper.SyncRelationship);
            }
        }
        
        /// <summary>
        /// Only a non-empty string parameter is opened; it is wrapped in FullPath for the shared
        /// shell-location command.
        /// </summary>
        private void OpenInExplorer(object argument)
        {
            var path = argument as string;
            if (!string.IsNullOrEmpty(path))
            {
                Common.Commands.ApplicationCommands.OpenShellLocationCommand.Execute(new FullPath(path));
            }
        }
        
        /// <summary>
        /// The controller is disposed only on explicit disposal, after the base class has done its
        /// own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Controller.Dispose();
            }
        }
        
        /// <summary>
        /// Maps a source to its media type. ITunes, WindowsMediaPlayer, MusicFolder and
        /// MusicLibrary all set the music flag; PictureFolder or PictureLibrary set the photo flag.
        /// Flags only turn on, and an unknown source throws before any notice is raised.
        /// </summary>
        public void SyncRelationshipsLoaded(Torrora.Media.MediaSource mediaType)
        {
            switch (mediaType)
            {
                case Torrora.Media.MediaSource.ITunes:
                case Torrora.Media.MediaSource.WindowsMediaPlayer:
                case Torrora.Media.MediaSource.MusicFolder:
                case Torrora.Media.MediaSource.MusicLibrary:
                    _syncRelationshipsLoadedMusic = true;
                    break;
                case Torrora.Media.MediaSource.PictureFolder:
                case Torrora.Media.MediaSource.PictureLibrary:
                    _syncRelationshipsLoadedPhoto = true;
                    break;
                case Torrora.Media.MediaSource.VideoFolder:
                case Torrora.Media.MediaSource.VideoLibrary:
                    _syncRelationshipsLoadedVideo = true;
                    break;
                case Torrora.Media.MediaSource.DocFolder:
                case Torrora.Media.MediaSource.DocLibrary:
                    _syncRelationshipsLoadedDoc = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mediaType");
            }

            // Raised even when a type other than the selected one loaded; in that case the getter
            // returns the same value as before.
            OnPropertyChanged("SelectedMediaTypeLoaded");
        }
    }
}
