/*
 * Code-behind for the embedded wizard's main panel, which only loads the XAML and sets no data
 * context.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for EmbeddedWizardMainPanelView.xaml
    /// </summary>
    public partial class EmbeddedWizardMainPanelView : UserControl
    {
        public EmbeddedWizardMainPanelView()
        {
            InitializeComponent();
        }
    }
}
