/*
 * Hosts the device connection view; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    public partial class ConnectDeviceView : UserControl
    {
        public ConnectDeviceView()
        {
            InitializeComponent();
        }
    }
}
