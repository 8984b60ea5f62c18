/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;


namespace CalneVio.Documents.View
{
    public partial class NameCollisionContentView : UserControl
    {
        public NameCollisionContentView()
        {
            InitializeComponent();
        }
    }
}
