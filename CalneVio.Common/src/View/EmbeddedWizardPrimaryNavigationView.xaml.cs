/*
 * Code-behind for the embedded wizard's primary navigation area, which loads its XAML layout and
 * adds no behavior of its own.
 */
using System.Windows.Controls;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for EmbeddedWizardPrimaryNavigationView.xaml
    /// </summary>
    public partial class EmbeddedWizardPrimaryNavigationView : UserControl
    {
        public EmbeddedWizardPrimaryNavigationView()
        {
            InitializeComponent();
        }
    }
}
