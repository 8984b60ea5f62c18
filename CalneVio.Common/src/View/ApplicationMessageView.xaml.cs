/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace CalneVio.Common.View
{
    public partial class ApplicationMessageView : UserControl
    {
        public ApplicationMessageView()
        : base()
        {
            this.InitializeComponent();
        }
    }
}
