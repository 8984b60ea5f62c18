/*
 * Code-behind for a WPF user control; construction only loads the layout and bindings declared in
 * its markup.
 */
using System.Windows.Controls;

namespace CalneVio.BackupRestore.View
{
    /// <summary>
    /// Interaction logic for BackupCategoryListView.xaml
    /// </summary>
    public partial class BackupCategoryListView : UserControl
    {
        public BackupCategoryListView()
        {
            InitializeComponent();
        }
    }
}
