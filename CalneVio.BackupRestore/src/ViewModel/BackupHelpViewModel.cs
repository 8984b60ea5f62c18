/*
 * The constructor and BackupHelpExecute have empty bodies, so this view model adds nothing to
 * ViewModelBase.
 */
using Microsoft.Practices.Composite.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Interfaces;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupHelpViewModel : ViewModelBase
    {
        public BackupHelpViewModel()
        {
        }

        internal void BackupHelpExecute()
        {
        }        
    }
}
