/*
 * Holds the state for a wizard that copies media from a device: one import checkbox and one item
 * count for each of music, pictures, videos and documents. Each setter stores its value and raises
 * PropertyChanged with its own property name, even when the value is unchanged. The view model
 * creates its own CopyDeviceMediaWizardController, handing it this instance, and disposes that
 * controller when it is itself disposed.
 */
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Settings;
using CalneVio.Media.View.Settings;

namespace CalneVio.Media.ViewModel.Settings
{
    public class CopyDeviceMediaWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Owned by this view model. Created in the constructor and released only in Dispose.
        /// </summary>
        private readonly CopyDeviceMediaWizardController _controller;
        private int _documentCount;
        private bool _importDocuments;
        private bool _importMusic;
        private bool _importPictures;
        private bool _importVideos;
        private int _musicCount;
        private int _pictureCount;
        private int _videoCount;

        public CopyDeviceMediaWizardViewModel()
        {
            // The controller receives this instance before any property has been set, so all flags
            // start false and all counts start 0.
            _controller = new CopyDeviceMediaWizardController(this);
        }

        /// <summary>
        /// Derived from the four counts rather than stored. For example, counts 0, 3, 0, 0 give
        /// true, and all zeros give false.
        /// </summary>
        public bool HasAnyMedia
        {
            get
            {
                // The counts are added as plain ints with no validation, so a negative count can
                // offset a positive one.
                return (_musicCount + _pictureCount + _videoCount + _documentCount) > 0;
            }
        }

        public bool ImportMusic
        {
            get
            {
                return _importMusic;
            }
            set
            {
                _importMusic = value;
                OnPropertyChanged("ImportMusic");
            }
        }

        public bool ImportPictures
        {
            get
            {
                return _importPictures;
            }
            set
            {
                _importPictures = value;
                OnPropertyChanged("ImportPictures");
            }
        }

        public bool ImportVideos
        {
            get
            {
                return _importVideos;
            }
            set
            {
                _importVideos = value;
                OnPropertyChanged("ImportVideos");
            }
        }

        public bool ImportDocuments
        {
            get
            {
                return _importDocuments;
            }
            set
            {
                _importDocuments = value;
                OnPropertyChanged("ImportDocuments");
            }
        }

        /// <summary>
        /// No range check is applied to any count; the value is stored as given.
        /// </summary>
        public int MusicCount
        {
            get
            {
                return _musicCount;
            }
            set
            {
                _musicCount = value;
                OnPropertyChanged("MusicCount");
            }
        }

        public int PictureCount
        {
            get
            {
                return _pictureCount;
            }
            set
            {
                _pictureCount = value;
                OnPropertyChanged("PictureCount");
            }
        }

        public int VideoCount
        {
            get
            {
                return _videoCount;
            }
            set
            {
                _videoCount = value;
                OnPropertyChanged("VideoCount");
            }
        }

        public int DocumentCount
        {
            get
            {
                return _documentCount;
            }
            set
            {
                _documentCount = value;
                OnPropertyChanged("DocumentCount");
            }
        }

        /// <summary>
        /// The controller is disposed only on the disposing path, before the base class runs its
        /// own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
