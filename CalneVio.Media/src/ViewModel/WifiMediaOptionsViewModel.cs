/*
 * Bindable state for media options: four flags and a status message, each raising PropertyChanged
 * with its own name on every set, even when the value is unchanged.
 */
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.ViewModel
{
    public class WifiMediaOptionsViewModel : ViewModelBase
    {
        private bool _remoteMusicEnabled;
        private bool _isRemoteMediaSupported;
        private bool _isMusicSourceLoaded;
        private bool _isUsbDriveMounted;
        private string _statusMessage;

        public WifiMediaOptionsViewModel()
        {
            // Starts with the device-not-connected message while all flags start false; this goes
            // through the property, so PropertyChanged fires before anyone can have subscribed.
            StatusMessage = Language.___DeviceNotConnectedOptionsStatusMessage;
        }

        public bool IsUsbDriveMounted
        {
            get { return _isUsbDriveMounted; }
            set
            {
                _isUsbDriveMounted = value;
                OnPropertyChanged("IsUsbDriveMounted");
            }
        }

        public bool IsRemoteMediaSupported
        {
            get { return _isRemoteMediaSupported; }
            set
            {
                _isRemoteMediaSupported = value;
                OnPropertyChanged("IsRemoteMediaSupported");
            }
        }

        public bool RemoteMusicEnabled
        {
            get { return _remoteMusicEnabled; }
            set
            {
                _remoteMusicEnabled = value;
                OnPropertyChanged("RemoteMusicEnabled");
            }
        }

        public bool IsMusicSourceLoaded
        {
            get { return _isMusicSourceLoaded; }
            set
            {
                _isMusicSourceLoaded = value;
                OnPropertyChanged("IsMusicSourceLoaded");
            }
        }

        /// <summary>
        /// There is no null check, so a null message is stored and raised like any other value.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }
    }
}
