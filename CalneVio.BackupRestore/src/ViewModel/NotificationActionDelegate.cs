using System;
using System.Linq;
using CalneVio.Common.Models;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    // Delegate for the events that call for user action from notification dialog
    public delegate void NotificationActionDelegate(BackupRestoreAction action, BackupRestoreOperation operation);
}
