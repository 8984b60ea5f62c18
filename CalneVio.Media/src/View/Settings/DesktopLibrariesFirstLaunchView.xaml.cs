using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for DesktopLibrariesFirstLaunchView.xaml
    /// </summary>
    public partial class DesktopLibrariesFirstLaunchView : UserControl
    {
        /// <summary>
        /// Create a new DesktopLibrariesFirstLaunchView.
        /// </summary>
        public DesktopLibrariesFirstLaunchView()
        {
            // Builds the first-launch library view from its XAML; the control carries no behaviour
            // of its own.
            InitializeComponent();
        }
    }
}
