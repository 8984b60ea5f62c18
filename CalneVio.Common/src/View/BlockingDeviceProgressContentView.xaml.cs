/*
 * Code-behind that only loads the XAML layout and does not set a data context of its own.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for BlockingDeviceProgressContentView.xaml
    /// </summary>
    public partial class BlockingDeviceProgressContentView : UserControl
    {
        public BlockingDeviceProgressContentView()
        {     
            InitializeComponent();
        }
    }
}
