/*
 * Code-behind for the embedded wizard's secondary navigation area, which only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for EmbeddedWizardSecondaryNavigationView.xaml
    /// </summary>
    public partial class EmbeddedWizardSecondaryNavigationView : UserControl
    {
        public EmbeddedWizardSecondaryNavigationView()
        {
            InitializeComponent();
        }
    }
}
