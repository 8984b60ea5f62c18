/*
 * Wraps one database stored in a backup file for the restore options list, exposing its name,
 * record count and formatted size. Selection changes adjust a running selected count on the
 * RestoreOptionsViewModel. The row starts disabled when the restore type is RESTORE_NONE.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupRestoreFileDatabaseViewModel : ViewModelBase 
    {
        public IBackupDatabaseInformation Database { get; private set; }
        public RestoreOptionsViewModel ViewModel { get; private set; }
        private bool _isSelected;
        
        public BackupRestoreFileDatabaseViewModel(IBackupDatabaseInformation database, RestoreOptionsViewModel viewModel, bool isSelected)
        {
            Database = database;
            ViewModel = viewModel;
            // Assigning through the property rather than the field means a true starting value
            // already adds one to the restore model's selected count.
            IsSelected = isSelected;

            if (ViewModel.RestoreType == RestoreType.RESTORE_NONE)
            {
                IsEnable = false;
            }
            else
            {
                IsEnable = true;
            }
        }

        public string Name
        {
            get { return Database.Name; }
        }

        public string DatabaseDisplayName
        {
            get { return Database.DisplayName; }
        }

        public uint Number
        {
            get { return Database.NumRecords; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The equality guard keeps the count balanced: setting the same value again would
                // otherwise add or subtract one more time than the number of selected rows.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Deselecting any row also clears select-all on the restore model.
                    if (!_isSelected)
                    {
                        if (ViewModel.IsSelectedAll)
                        {
                            ViewModel.IsSelectedAll = false;
                        }
                        ViewModel.SetSelectedCount(-1);
                    }
                    else
                    {
                        ViewModel.SetSelectedCount(1);
                    }
                    OnPropertyChanged("IsSelected");
                }                   
            }
        }

        private bool isEnable;
        public bool IsEnable
        {
            get { return isEnable; }

            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public string Size
        {
            get { return FileSizeFormatter.ToFileSize(Database.Size); }
        }
    }
}
