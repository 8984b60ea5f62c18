using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for ShortDeviceStatusSideContentView.xaml
    /// </summary>
    public partial class ShortDeviceStatusSideContentView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShortDeviceStatusSideContentView"/> class.
        /// </summary>
        public ShortDeviceStatusSideContentView()
        {
            // Builds the control from its markup; the device status content is bound there.
            InitializeComponent();
        }
 	
    }
}
