/*
 * Settings page for a single device pin. It creates a DeviceSettingsController with this instance
 * and the pin, and reads the initial linked state from it. For a non-zero pin it builds music,
 * picture, video and document library settings view models, each paired with a
 * DeviceLibrarySettingsView whose DataContext is that view model. GetLibraryContent picks one of
 * them by media type. The controller is disposed with this view model; the four library view
 * models are not disposed here.
 */
using System;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Settings;
using CalneVio.Media.View.Settings;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.Settings
{
    public class DeviceSettingsViewModel : ApplicationContentViewModel
    {
        private string _deviceFriendlyName;
        private bool _isLinked;

        public DeviceLibrarySettingsViewModel MusicLibrary { get; private set; }
        public DeviceLibrarySettingsViewModel PicturesLibrary { get; private set; }
        public DeviceLibrarySettingsViewModel VideosLibrary { get; private set; }
        public DeviceLibrarySettingsViewModel DocsLibrary { get; private set; }
        public DeviceSettingsController Controller { get; private set; }

        public string DeviceFriendlyName
        {
            get
            {
                return _deviceFriendlyName;
            }

            // The setter is internal, so only code in this assembly can change the displayed name.
            internal set
            {
                _deviceFriendlyName = value;
                OnPropertyChanged("DeviceFriendlyName");
            }
        }

        public bool IsLinked
        {
            get
            {
                return _isLinked;
            }

            set
            {
                _isLinked = value;
                OnPropertyChanged("IsLinked");
            }
        }

        public DeviceSettingsViewModel(uint devicePin)
        {
            Controller = new DeviceSettingsController(this, devicePin);
            // Written to the field directly, so no PropertyChanged is raised for the initial
            // value.
            _isLinked = Controller.GetIsLinked();

            // A pin of 0 leaves all four library properties null, so GetLibraryContent then
            // returns null for the four supported types.
            if (devicePin != 0)
            {
                // Controller is already assigned at this point, so each library's
                // ChangeImportPathCommand can reach DeviceSettings.Controller.
                MusicLibrary = new DeviceLibrarySettingsViewModel(this, MediaSource.Music);
                MusicLibrary.ViewSource = new DeviceLibrarySettingsView { DataContext = MusicLibrary };
                PicturesLibrary = new DeviceLibrarySettingsViewModel(this, MediaSource.Picture);
                PicturesLibrary.ViewSource = new DeviceLibrarySettingsView { DataContext = PicturesLibrary };
                VideosLibrary = new DeviceLibrarySettingsViewModel(this, MediaSource.Video);
                VideosLibrary.ViewSource = new DeviceLibrarySettingsView { DataContext = VideosLibrary };
                DocsLibrary = new DeviceLibrarySettingsViewModel(this, MediaSource.Document);
                DocsLibrary.ViewSource = new DeviceLibrarySettingsView { DataContext = DocsLibrary };
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Controller.Dispose();
            }

            base.Dispose(disposing);
        }

        public object GetLibraryContent(MediaType newNavigationType)
        {
            // For example, MediaType.Picture returns PicturesLibrary. Any type outside the four
            // listed throws ArgumentOutOfRangeException.
            switch (newNavigationType)
            {
                case MediaType.Music:
                    return MusicLibrary;

                case MediaType.Picture:
                    return PicturesLibrary;

                case MediaType.Video:
                    return VideosLibrary;

                case MediaType.Document:
                    return DocsLibrary;

                default:
                    throw new ArgumentOutOfRangeException("newNavigationType");
            }
        }
    }
}
