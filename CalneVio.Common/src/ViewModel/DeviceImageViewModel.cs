/*
 * Presents a device's image panel state: a connection-state text and whether the friendly name is
 * shown. The constructor subscribes to the device's PropertyChanged and computes both values once.
 * Afterwards a change to IsOnline recomputes the connection text and a change to FriendlyName
 * recomputes the name flag. The device must not be null, because the constructor subscribes to its
 * event at once.
 */
using System.ComponentModel;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Resources;
using CalneVio.Services.Device;

namespace CalneVio.Common.ViewModel
{
    public class DeviceImageViewModel : ViewModelBase
    {       
        public DeviceImageViewModel(IDevice device)
        {
            // Defaults to true and is not changed anywhere else in this class.
            UseAsLeftHandContent = true;
            
            Device = device;

            Device.PropertyChanged += OnDevicePropertyChanged;

            RefreshConnectionState();
            RefreshShouldShowFriendlyName();
        }

        public bool UseAsLeftHandContent { get; set; }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other device properties, IsBricked included, trigger no refresh here; the bricked
            // state is read only when IsOnline changes or at construction.
            if (string.Compare(e.PropertyName, "IsOnline") == 0)
            {
                RefreshConnectionState();
            }
            else if (e.PropertyName == "FriendlyName")
            {
                RefreshShouldShowFriendlyName();
            }
        }

        public IDevice Device { get; private set; }
        
        private bool _shouldShowFriendlyName;
        public bool ShouldShowFriendlyName {
            get { return _shouldShowFriendlyName; }
            set
            {
                _shouldShowFriendlyName = value;
                OnPropertyChanged("ShouldShowFriendlyName");
            }
        }

        private void RefreshShouldShowFriendlyName()
        {
            // Hidden when the name is empty or whitespace and for devices of OS type Playbook;
            // shown otherwise.
            if (Device == null || string.IsNullOrWhiteSpace(Device.FriendlyName) || Device.OsType == DeviceOsType.Playbook)
            {
                ShouldShowFriendlyName = false;
            }
            else
            {
                ShouldShowFriendlyName = true;
            }

            OnPropertyChanged("ShouldShowFriendlyName");
        }
        
        private string _connectionState;
        public string ConnectionState {
            get { return _connectionState; }
            private set
            {
                _connectionState = value;
                OnPropertyChanged("ConnectionState");
            }
        }

        private void RefreshConnectionState()
        {
            // Offline takes precedence: a device that is both offline and bricked shows as
            // disconnected, and bricked is shown only for an online device.
            if (Device != null && !Device.IsOnline)
            {
                ConnectionState = Language.DeviceStatusDisconnected;
            }
            else if (Device != null && Device.IsBricked)
            {
                ConnectionState = Language.Bricked;
            }
            else
            {
                ConnectionState = Language.DeviceStatusConnected;
            }
        }
    }
}
