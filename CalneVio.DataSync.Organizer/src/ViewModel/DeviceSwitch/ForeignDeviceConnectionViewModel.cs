/*
 * Supplies the foreign-device connection view with a view model whose only behavior is setting its
 * display name to a localized title.
 */
using System.ComponentModel;
using System.Windows;

using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer.ViewModel.DeviceSwitch
{
    public class ForeignDeviceConnectionViewModel : ViewModelBase
    {
        public ForeignDeviceConnectionViewModel()
        {
            DisplayName = Language.OldDeviceNotGallaViaTitle;
        }
    }
}
