using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for WizardPage.xaml
    /// </summary>
    public partial class WizardPage : Page
    {
        /// <summary>
        /// Navigation area and content grid are laid out in XAML.
        /// </summary>
        public WizardPage()
        {
            InitializeComponent();
        }
    }
}
