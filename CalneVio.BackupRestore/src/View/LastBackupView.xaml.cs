/*
 * Shows last-backup details by binding a user control to the shared main backup and restore view
 * model.
 */
using System.Windows.Controls;
using CalneVio.Common;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Common.Events;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
    public partial class LastBackupView : UserControl
    {
        public LastBackupView(BackupRestoreMainViewModel viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
        }
    }
}
