using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for DesktopLibrariesView.xaml
    /// </summary>
    public partial class DesktopLibrariesView : UserControl
    {
        /// <summary>
        /// Create a new DesktopLibrariesView.
        /// </summary>
        public DesktopLibrariesView()
        {
            // Builds the libraries view from XAML; all behaviour comes from the markup and its
            // bindings.
            InitializeComponent();
        }
    }
}
