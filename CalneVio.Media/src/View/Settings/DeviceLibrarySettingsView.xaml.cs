/*
 * Code-behind for the device library settings view; the constructor only loads the markup declared
 * in XAML.
 */
namespace CalneVio.Media.View.Settings
{
    using System.Windows;

    using Media;
    using Torrora.Media.Import;
    using CalneVio.Media.ViewModel.Settings;
    using CalneVio.Common.Resources;
    using CalneVio.Media.ViewModel;

    public partial class DeviceLibrarySettingsView
    { 
        public DeviceLibrarySettingsView()
        {
            InitializeComponent();
        }
    }
}
