/*
 * Side-panel model holding the selected device's image model and a free-text transition status,
 * each announcing its changes.
 */
namespace CalneVio.Common.ViewModel
{
    using CalneVio.Services.Device;

    public class ShortDeviceStatusSideContentViewModel : ViewModelBase
    {
        public DeviceImageViewModel DeviceStatusContent
        {
            get
            {
                return this._deviceStatusContent;
            }

            set
            {
                this._deviceStatusContent = value;
                this.OnPropertyChanged("DeviceStatusContent");
            }
        }

        /// <summary>
        /// Builds a new DeviceImageViewModel on every call, even for the same device; null clears
        /// the device content.
        /// </summary>
        public void SetSelectedDevice(IDevice device)
        {
            if (device != null)
            {
                this.DeviceStatusContent = new DeviceImageViewModel(device);
            }
            else
            {
                this.DeviceStatusContent = null;
            }
        }

        /// <summary>
        /// Clears only the status, with a change notification; the device content is kept.
        /// </summary>
        public void ResetDeviceTransitionStatus()
        {
            this.DeviceTransitionStatus = null;
        }

        private DeviceImageViewModel _deviceStatusContent;

        private string _deviceTransitionStatus;
        public string DeviceTransitionStatus
        {
            get
            {
                return this._deviceTransitionStatus;
            }
            set
            {
                this._deviceTransitionStatus = value;
                this.OnPropertyChanged("DeviceTransitionStatus");
            }
        }

    }
}
