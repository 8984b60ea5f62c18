/*
 * Builds and manages the collection of device database rows shown for backup. Both GetDatabases
 * overloads wrap each entry of a device database list in a row bound to a BackupListViewViewModel.
 * One overload takes that model from a BackupOptionsSheetViewModel, and a null list yields an
 * empty collection. Rows start disabled, so SetSelectedAll changes nothing until SetEnableAll has
 * enabled them.
 */
using System.Collections.ObjectModel;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupRestoreDeviceDatabases : ObservableCollection<BackupRestoreDeviceDatabaseViewModel >
    {
        /// <summary>
        /// Number of read-only rows counted by the last SetEnableAll call in CLEAR mode. It is
        /// reset to zero by any other call.
        /// </summary>
        public int DisabledCount
        {
            get;
            set;
        }

        public BackupRestoreDeviceDatabases()
        {
        }


        public static BackupRestoreDeviceDatabases GetDatabases(IDeviceDatabaseList deviceDatabaseList,
            BackupOptionsSheetViewModel viewModel)
        {
            var deviceDatabases = new BackupRestoreDeviceDatabases();

            if (deviceDatabaseList != null)
            {
                foreach (var databaseInfo in deviceDatabaseList)
                {
                    var newDeviceDatabase = new BackupRestoreDeviceDatabaseViewModel(databaseInfo.Value,
                        viewModel.BackupListViewModel);
                    deviceDatabases.Add(newDeviceDatabase);
                }
            }
            return deviceDatabases;
        }



        public static BackupRestoreDeviceDatabases GetDatabases(IDeviceDatabaseList deviceDatabaseList,
            BackupListViewViewModel viewModel)
        {
            var deviceDatabases = new BackupRestoreDeviceDatabases();

            if (deviceDatabaseList != null)
            {
                foreach (var databaseInfo in deviceDatabaseList)
                {
                    var newDeviceDatabase = new BackupRestoreDeviceDatabaseViewModel(databaseInfo.Value,
                        viewModel);
                    deviceDatabases.Add(newDeviceDatabase);
                }
            }
            return deviceDatabases;
        }



        public void SetSelectedAll(bool selectedAll)
        {
            foreach (var database in this)
            {
                // Only enabled rows whose state differs are touched, so each change goes through
                // the row setter and updates the list model once.
                if (database.IsSelected != selectedAll && database.IsEnable)
                {
                    database.IsSelected = selectedAll;
                }
            }
        }

        public void SetEnableAll(bool enableAll,Operation operation)
        {
            DisabledCount = 0;
            foreach (var database in this)
            {
                // Read-only rows are counted whenever the operation is CLEAR, whether or not their
                // enable state would change.
                if (operation == Operation.CLEAR && database.ReadOnly == true)
                {
                    // processing ReadOnly db in CLEAR mode
                    DisabledCount++;
                }
                if (database.IsEnable != enableAll)
                {
                    // In CLEAR mode read-only rows keep their current enable state. For example,
                    // with three disabled rows of which one is read-only, SetEnableAll(true,
                    // CLEAR) enables two rows and leaves DisabledCount at 1.
                    if ((operation != Operation.CLEAR) || database.ReadOnly == false)
                    {
                        database.IsEnable = enableAll;
                    }
                }                
            }
        }
    }
}
