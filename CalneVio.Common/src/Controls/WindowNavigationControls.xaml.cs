/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Interaction logic for WindowNavigationControls.xaml
    /// </summary>
    public partial class WindowNavigationControls : UserControl
    {
        public WindowNavigationControls()
        {
            InitializeComponent();
        }
    }
}
