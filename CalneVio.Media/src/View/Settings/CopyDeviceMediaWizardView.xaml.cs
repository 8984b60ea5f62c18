using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View.Settings
{
    /// <summary>
    /// Interaction logic for CopyDeviceMediaWizardView.xaml
    /// </summary>
    public partial class CopyDeviceMediaWizardView : UserControl
    {
        /// <summary>
        /// Create a new CopyDeviceMediaWizardView.
        /// </summary>
        public CopyDeviceMediaWizardView()
        {
            // Loads the XAML that defines the wizard's layout; the control has no logic of its
            // own.
            InitializeComponent();
        }
    }
}
