/*
 * Code-behind for the missing-media warning dialog; the constructor only loads its markup.
 */
namespace CalneVio.Media.View
{
    using System.Windows;
    
    using Common.View;

    public partial class MissingMediaDialogView : MessageBoxViewBase
    {
        public MissingMediaDialogView()
        {
            InitializeComponent();
        }
    }
}
