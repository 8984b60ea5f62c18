/*
 * Code-behind for a WPF user control with no logic of its own beyond building its markup-defined
 * component tree.
 */
using System.Windows.Controls;

namespace CalneVio.BackupRestore.View
{
    /// <summary>
    /// Interaction logic for BackupConstomConfiguration.xaml
    /// </summary>
    public partial class BackupConstomConfiguration : UserControl
    {
        public BackupConstomConfiguration()
        {  
            InitializeComponent();
        }
    }
}
