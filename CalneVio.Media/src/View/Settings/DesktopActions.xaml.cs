using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for DesktopActions.xaml
    /// </summary>
    public partial class DesktopActions : UserControl
    {
        /// <summary>
        /// Initializes a new instance of type DesktopActions.
        /// </summary>
        public DesktopActions()
        {
            // Loads the layout from DesktopActions.xaml; named elements and bindings declared
            // there exist only after this call returns.
            InitializeComponent();
        }
    }
}
