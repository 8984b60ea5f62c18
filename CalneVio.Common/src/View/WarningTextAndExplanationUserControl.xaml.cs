using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for WarningTextAndExplanationUserControl.xaml
    /// </summary>
    public partial class WarningTextAndExplanationUserControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WarningTextAndExplanationUserControl"/> class.
        /// </summary>
        public WarningTextAndExplanationUserControl()
        {
            // Builds the control from its markup; no view model is set here.
            InitializeComponent();
        }
    }
}
