/*
 * Code-behind for the integration options page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalneVio.Services.BesIntegration.View
{
    public partial class IntegrationOptionsView : UserControl
    {
        public IntegrationOptionsView()
        {
            InitializeComponent();
        }
    }
}
