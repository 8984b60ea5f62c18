using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for DeviceImageView.xaml
    /// </summary>
    public partial class DeviceImageView : UserControl
    {
        /// <summary>
        /// Builds the control from its markup; no view model is set here.
        /// </summary>
        public DeviceImageView()
        {
            InitializeComponent();
        }
    }
}
