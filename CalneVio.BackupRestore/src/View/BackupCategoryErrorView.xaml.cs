/*
 * Code-behind for a WPF user control whose constructor only builds the component tree defined in
 * markup.
 */
using System.Windows.Controls;

namespace CalneVio.BackupRestore.View
{
    /// <summary>
    /// Interaction logic for BackupCategoryErrorView.xaml
    /// </summary>
    public partial class BackupCategoryErrorView : UserControl
    {
        public BackupCategoryErrorView()
        {
            InitializeComponent();
        }
    }
}
