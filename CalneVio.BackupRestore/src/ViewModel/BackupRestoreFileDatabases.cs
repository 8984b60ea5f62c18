/*
 * Builds and manages the collection of backup-file database rows offered for restore. GetDatabases
 * returns null rather than an empty collection when given no list, and every row starts
 * unselected. The two-argument SetEnableAll matches each row by name against the device's database
 * list. It enables only rows present on the device and not read-only, and counts the rest in
 * ReadOnlyCount.
 */
using System.Collections.ObjectModel;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupRestoreFileDatabases : ObservableCollection<BackupRestoreFileDatabaseViewModel>
    {
        public int ReadOnlyCount  { get; private set; }

        public BackupRestoreFileDatabases()
        {
        }

        public static BackupRestoreFileDatabases GetDatabases(IBackupDatabaseList fileDatabaseList,
            RestoreOptionsViewModel viewModel)
        {
            if (fileDatabaseList == null)
            {
                return null;
            }
            var fileDatabases = new BackupRestoreFileDatabases();

            foreach (var databaseInfo in fileDatabaseList)
            {
                var newFileDatabase = new BackupRestoreFileDatabaseViewModel(databaseInfo.Value, viewModel, false);
                fileDatabases.Add(newFileDatabase);
            }
            return fileDatabases;
        }

        public void SetSelectedAll(bool selectedAll)
        {
            foreach (var database in this)
            {
                // Disabled rows are always cleared, even when selecting all, so a row disabled
                // after being picked drops out of the selection.
                if (!database.IsEnable && database.IsSelected)
                {
                    database.IsSelected = false;
                }
                else if ((database.IsEnable) && (database.IsSelected != selectedAll))
                {
                    database.IsSelected = selectedAll;
                }
            }
        }

        public void SetEnableAll(bool enableAll)
        {
            foreach (var database in this)
            {
                if (database.IsEnable != enableAll)
                {
                    database.IsEnable = enableAll;
                }
            }
        }

        public void SetEnableAll(bool enableAll, IDeviceDatabaseList databases)
        {
            ReadOnlyCount = 0;
            // Without a device list every row takes enableAll and ReadOnlyCount stays zero.
            if (databases == null)
            {
                SetEnableAll(enableAll);                
                return;
            }
            
            IDeviceDatabaseInformation deviceInfo;            
            foreach (var database in this)
            {
                if (databases.ContainsKey(database.Name))
                {
                    // A name that is found but whose value is null counts as writable, so the row
                    // is enabled.
                    if (databases.TryGetValue(database.Name, out deviceInfo)) 
                    {
                        if ((deviceInfo != null) && (deviceInfo.ReadOnly))
                        {
                            ReadOnlyCount++;
                            database.IsEnable = false;
                        }
                        else                        
                        {
                            database.IsEnable = true;
                        }                        
                    }                    
                }
                else
                {
                    // A name missing from the device also counts toward ReadOnlyCount. For
                    // example, rows A, B and C checked against a device holding A writable and B
                    // read-only leave only A enabled and ReadOnlyCount at 2.
                    ReadOnlyCount++;
                    database.IsEnable = false;
                }                
            }
        }
    }
}
