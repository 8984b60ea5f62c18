using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for DeviceMediaSettings.xaml
    /// </summary>
    public partial class DeviceMediaSettings : UserControl
    {
        /// <summary>
        /// Create a new DeviceMediaSettings.
        /// </summary>
        public DeviceMediaSettings()
        {
            // Builds the device media settings view from XAML; the control has no code of its own.
            InitializeComponent();
        }
    }
}
