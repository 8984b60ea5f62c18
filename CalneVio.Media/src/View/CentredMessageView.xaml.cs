/*
 * Code-behind for a message view; its constructor only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace CalneVio.Media.View
{
    public partial class CentredMessageView : UserControl
    {
        public CentredMessageView()
        {
            InitializeComponent();
        }
    }
}
