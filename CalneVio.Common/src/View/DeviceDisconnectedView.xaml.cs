using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for DeviceDisconnectedView.xaml
    /// </summary>
    public partial class DeviceDisconnectedView : UserControl
    {
        /// <summary>
        /// Markup-only view; the constructor just loads the XAML layout.
        /// </summary>
        public DeviceDisconnectedView()
        {
            InitializeComponent();
        }
    }
}
