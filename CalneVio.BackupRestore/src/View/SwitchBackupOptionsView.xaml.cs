/*
 * Code-behind for the switch backup options user control; it only builds its markup-defined
 * layout.
 */
using System.Windows.Controls;

namespace CalneVio.BackupRestore.View
{
    public partial class SwitchBackupOptionsView : UserControl
    {
        public SwitchBackupOptionsView()
        {
            InitializeComponent();
        }
    }
}
