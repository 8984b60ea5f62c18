/*
 * Bindable device media settings holding one flag for automatic camera import, which raises a
 * change notice on every set.
 */
namespace CalneVio.Media.ViewModel.Settings
{
    using Common.ViewModel;

    public class DeviceMediaSettingsViewModel : ViewModelBase
    {
        private bool _autoImportCameraEnabled;

        public bool AutoImportCameraEnabled
        {
            get { return _autoImportCameraEnabled; }
            set
            {
                _autoImportCameraEnabled = value;
                OnPropertyChanged("AutoImportCameraEnabled");
            }
        }
    }
}
