/*
 * Code-behind for a user control whose only work is loading its XAML content.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    public partial class ApplicationMessagesView : UserControl 
    {
        public ApplicationMessagesView()
        : base()
        {
            this.InitializeComponent();
        }
    }
}
