/*
 * Wraps one device database for a row in the backup list, exposing its name, record count,
 * read-only flag and formatted size. It keeps a selection flag in step with the owning
 * BackupListViewViewModel. The starting selection is read from that model when the row is built,
 * and every later change is pushed back to it by database name.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupRestoreDeviceDatabaseViewModel : ViewModelBase 
    {
        public IDeviceDatabaseInformation Database { get; private set; }
        public BackupListViewViewModel ViewModel { get; private set; }
        private bool _isSelected;

        public BackupRestoreDeviceDatabaseViewModel(IDeviceDatabaseInformation database, BackupListViewViewModel viewModel)
        {
            Database = database;
            ViewModel = viewModel;
            // Selection is read from the list model rather than defaulted, so a database the model
            // already marks as selected starts checked.
            _isSelected = ViewModel.IsDatabaseSelected(Database.Name);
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

        public bool ReadOnly
        {
            get { return Database.ReadOnly; }
        }

        public string Size
        {
            get { return FileSizeFormatter.ToFileSize(Database.Size); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Clearing any one row also turns off the list-wide select-all flag before the
                // name is removed from the selection. Setting a row does not turn select-all back
                // on.
                if (!_isSelected)
                {
                    if (ViewModel.IsSelectedAll)
                    {
                        ViewModel.IsSelectedAll = false;
                    }
                    ViewModel.SetDatabaseUnSelected(Name);
                }    
                else
                {
                    ViewModel.SetDatabaseSelected(Name); 
                }
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isEnable;
        public bool IsEnable
        {
            get{ return isEnable; }

            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

    }
}
