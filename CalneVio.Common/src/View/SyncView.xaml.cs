/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    public partial class SyncView : UserControl
    {
        public SyncView()
        {
            InitializeComponent();
        }
    }
}
