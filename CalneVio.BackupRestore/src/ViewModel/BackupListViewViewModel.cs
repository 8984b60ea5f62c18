/*
 * Loads the list of a device's backup databases and tracks which of them the user has picked by
 * name. LoadDeviceDatabases acquires the device, or takes one the caller already holds. It fetches
 * the list through the device's backup/restore service, then marshals to the UI thread to build
 * the item view models and notify listeners through delegates. The loading flags and text drive a
 * progress or failure indicator. Item selection arrives through SetDatabaseSelected and
 * SetDatabaseUnSelected. The Get methods turn the selection into lists of database information for
 * backup, restore, quick sync or size totals.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device.BackupRestore;
using System.Collections.Generic;
using CalneVio.Services.Device;
using System;
using System.Windows.Input;
using CalneVio.BackupRestore.Model;
using CalneVio.Common;
using System.Windows;
using CalneVio.BackupRestore.View;
using Torrora.Common.Utilities;
using System.Diagnostics.CodeAnalysis;
using CalneVio.BackupRestore.Resources;
using System.Windows.Threading;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupListViewViewModel : ViewModelBase
    {
        private BackupRestoreModel _model;
        /// <summary>
        /// Maps each loaded database name to its information; rebuilt on every load, and a repeated
        /// name would make Dictionary.Add throw.
        /// </summary>
        private Dictionary<String, IDeviceDatabaseInformation> _deviceDatabasesDictionary;
        private Boolean _custom;
        /// <summary>
        /// Raw list from the last successful fetch; GetSelectedDatabaseSizeTotal returns 0 while
        /// this is still null.
        /// </summary>
        private IDeviceDatabaseList _deviceDatabaseList;
        private BackupRestoreDeviceDatabases _deviceDatabases;

        // async load indicator related
        private bool _loadingContent;
        private bool _loadingContentFailed;
        private string _loadingContentString;
        private bool _isSelectedAll;

        #region delegate
        public UpdateSelectedDatabases UpdateSelectedDatabasesDelegate;        
        #endregion delegate

        #region delegate Update UI
        public UpdateDatabases UpdateDatabasesDelegate;
        public UpdateView UpdateViewDelegate;
        #endregion

        #region Command
        public CommandBase SelectAllCommand { get; private set; }
        #endregion

        public BackupListViewViewModel(BackupRestoreModel model) 
            : base()
        {
            _model = model;
            // The can-execute check makes Select All unavailable until at least one database is
            // loaded.
            SelectAllCommand = new CommandBase(p => { SelectAllExecute(); }, p => { return SelectAllCanExecute(); });
        }

        public BackupListViewView CurrentView { get; set; }

        /// <summary>
        /// Names of the selected databases; created lazily on the first selection, so it may be
        /// null.
        /// </summary>
        public HashSet<string> SelectedSet { get; set; }

        public Boolean Custom
        {
            get { return _custom; }
            set
            {
                _custom = value;
                OnPropertyChanged("Custom");
            }
        }

        public Boolean ShowSizeColumn
        {
            get
            {
                return _model.CurrentDevice.Capabilities.BackupTransferSizeEstimatesSupported;
            }
        }

        /// <summary>
        /// Name column width
        /// </summary>
        public double NameColumnWidth
        {
            get
            {
                // The name column is 60 wider when the size column is hidden, because the device
                // gives no size estimates.
                return ShowSizeColumn ? 140 : 200;
            }
        }

        public BackupRestoreDeviceDatabases DeviceDatabases
        {
            get { return _deviceDatabases; }
            set
            {
                _deviceDatabases = value;
                OnPropertyChanged("DeviceDatabases");
            }
        }

        #region indicator
        public Boolean LoadingContent
        {
            get { return _loadingContent; }
            set
            {
                _loadingContent = value;
                if (UpdateViewDelegate != null)
                {
                    // Runs before PropertyChanged is raised, so the view is updated before bound
                    // listeners see the new value.
                    UpdateViewDelegate();
                }
                OnPropertyChanged("LoadingContent");
            }
        }

        public Boolean LoadingContentFailed
        {
            get { return _loadingContentFailed; }
            set
            {
                _loadingContentFailed = value;

                OnPropertyChanged("LoadingContentFailed");
            }
        }

        public String LoadingContentString
        {
            get { return _loadingContentString; }
            set
            {
                _loadingContentString = value;

                OnPropertyChanged("LoadingContentString");
            }
        }

        public bool IsSelectedAll
        {
            get
            {
                return _isSelectedAll;
            }
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged("IsSelectedAll");
                // Forces WPF to re-query CanExecute so SelectAllCommand reflects the change.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        internal void LoadDeviceDatabases()
        {
            // Lets show the loader
            this.LoadingContent = true;
            this.LoadingContentString = Desktop.BackupRestore.Resources.Language.BackupLoadContent;
            this.LoadingContentFailed = false;

            // Clearing the list first hides stale databases from a previous device while loading.
            DeviceDatabases = null;
            
            // The callback runs once acquisition finishes; the return value covers an immediate
            // failure, so either path can show the error.
            DeviceAcquireResult acquireResult = _model.AcquireDeviceRequest(delegate(IDevice device, object token, DeviceAcquireResult result)
            {
                if (result != DeviceAcquireResult.Success)
                {
                    LoadContentError();                    
                    return;
                }

                GetDeviceDatabases(device, token);                
            });

            if (acquireResult != DeviceAcquireResult.Success)
            {
                LoadContentError();
            }
        }

        /// <summary>
        /// Used when the caller already holds an acquired device and its token, skipping
        /// acquisition.
        /// </summary>
        internal void LoadDeviceDatabases(IDevice device, object token)
        {
            // Lets show the loader
            this.LoadingContent = true;
            this.LoadingContentString = Desktop.BackupRestore.Resources.Language.BackupLoadContent;
            this.LoadingContentFailed = false;

            DeviceDatabases = null;

            GetDeviceDatabases(device, token);
        }

        internal void GetDeviceDatabases(IDevice device, object token)
        {
            try
            {
                // No listener is needed here; the service is used only for its synchronous
                // DeviceDatabases query.
                DeviceBackupRestoreEventHandler backupRestoreHandler = new DeviceBackupRestoreEventHandler(null);
                IBackupRestoreDeviceService backupRestore = device.GetBackupRestoreService(token, backupRestoreHandler);
                _deviceDatabaseList = backupRestore.DeviceDatabases();

                // Invoke blocks this thread until LoadContent has run on the UI thread, because
                // the item view models are bound to the UI.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {                    
                    LoadContent(_deviceDatabaseList);
                }));
            }
            catch (BackupRestoreException e)
            {
                LogService.Logger.ErrorFormat("Load content exception: BackupRestore detail error = {0}, message: {1}", e.ErrorCode, e.Message);
                LoadContentError();
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Load content exception", e);
                LoadContentError();
            }
        }

        /// <summary>
        /// LoadingContent stays true, so the indicator remains visible and shows the failure text
        /// instead of the list.
        /// </summary>
        internal void LoadContentError()
        {
            LoadingContentFailed = true;
            LoadingContentString = Desktop.BackupRestore.Resources.Language.BackupLoadContentFailed; ;
        }

        private void LoadContent(IDeviceDatabaseList deviceDatabaseList)
        {
            LoadingContent = false;

            LoadDatabaseList(deviceDatabaseList);

            if (UpdateDatabasesDelegate != null)
            {
                UpdateDatabasesDelegate();
            }            
            // Lets SelectAllCommand become available now that databases exist.
            CommandManager.InvalidateRequerySuggested();
        }

        private void LoadDatabaseList(IDeviceDatabaseList deviceDatabaseList)
        {            
            // Passing this view model lets each item report its selection back through
            // SetDatabaseSelected and SetDatabaseUnSelected.
            DeviceDatabases = BackupRestoreDeviceDatabases.GetDatabases(deviceDatabaseList, this);

            if(_deviceDatabasesDictionary != null)
            {
                _deviceDatabasesDictionary.Clear();
                _deviceDatabasesDictionary = null;
            }
            
            if(DeviceDatabases != null)
            {
                _deviceDatabasesDictionary = new Dictionary<string, IDeviceDatabaseInformation>();
                foreach (BackupRestoreDeviceDatabaseViewModel db in DeviceDatabases)
                {
                    _deviceDatabasesDictionary.Add(db.Name, db.Database);
                }
            }            
        }

        /// <summary>
        /// Requires DeviceDatabases to be loaded. Listeners are notified only when the name is new,
        /// so repeated calls for the same name are harmless.
        /// </summary>
        public void SetDatabaseSelected(String name)
        {
            if (SelectedSet == null)
            {
                SelectedSet = new HashSet<String>();
            }

            if (!SelectedSet.Contains(name))
            {
                SelectedSet.Add(name);

                if (UpdateSelectedDatabasesDelegate != null)
                {
                    UpdateSelectedDatabasesDelegate(SelectedSet);
                }
            }

            // Example: 10 databases with 2 disabled means 8 selections mark all as selected. The
            // backing field is set directly, which skips the setter's command re-query.
            if(SelectedSet!=null && 
               SelectedSet != null && 
               SelectedSet.Count == (DeviceDatabases.Count - DeviceDatabases.DisabledCount))
            {
                _isSelectedAll = true;
                OnPropertyChanged("IsSelectedAll");
            }
        }

        public void SetDatabaseUnSelected(String name)
        {
            // Unknown names and a never-created set are ignored without notifying listeners.
            if (SelectedSet != null && SelectedSet.Contains(name))
            {
                SelectedSet.Remove(name);

                if (UpdateSelectedDatabasesDelegate != null)
                {
                    UpdateSelectedDatabasesDelegate(SelectedSet);
                }
            }
        }

        public Boolean IsDatabaseSelected(String name)
        {
            if (SelectedSet == null)
            {
                return false;
            }

            return SelectedSet.Contains(name);
        }

        internal void SelectAllExecute()
        {
            if (DeviceDatabases != null && DeviceDatabases.Count > 0)
            {
                // Applies the current IsSelectedAll value to every item; it does not toggle it.
                DeviceDatabases.SetSelectedAll(IsSelectedAll);
            }
        }

        internal bool SelectAllCanExecute()
        {
            return DeviceDatabases != null && DeviceDatabases.Count > 0;
        }

        /// <summary>
        /// Reads the loaded item view models. With allSelected set, every item is returned;
        /// otherwise only names in SelectedSet. The list is empty when nothing is loaded.
        /// </summary>
        public List<IDeviceDatabaseInformation> GetSelectedDatabaseName(Boolean allSelected)
        {
            List<IDeviceDatabaseInformation> selectedDatabases = new List<IDeviceDatabaseInformation>();
            if (DeviceDatabases != null)
            {
                foreach (BackupRestoreDeviceDatabaseViewModel db in DeviceDatabases)
                {
                    if (allSelected || (SelectedSet != null && SelectedSet.Contains(db.Name)))
                    {
                        selectedDatabases.Add(db.Database);
                    }
                }
            }
            return selectedDatabases;
        }

        /// <summary>
        /// Ignores the selection and returns every loaded database that is not read-only.
        /// </summary>
        public List<IDeviceDatabaseInformation> GetNotReadOnlyDatabaseName()
        {
            List<IDeviceDatabaseInformation> notReadOnlyDatabases = new List<IDeviceDatabaseInformation>();
            foreach (BackupRestoreDeviceDatabaseViewModel db in DeviceDatabases)
            {
                if (!db.ReadOnly)
                {
                    notReadOnlyDatabases.Add(db.Database);
                }
            }
            return notReadOnlyDatabases;
        }

        /// <summary>
        /// Works on the caller's list keyed by name rather than on the loaded items, and returns an
        /// empty list when nothing is selected and allSelected is false.
        /// </summary>
        public List<IDeviceDatabaseInformation> GetSelectedDatabaseNames(IDeviceDatabaseList deviceDatabases, Boolean allSelected)
        {
            List<IDeviceDatabaseInformation> selectedDatabases = new List<IDeviceDatabaseInformation>();
            if (allSelected || SelectedSet != null)
            {
                foreach (var db in deviceDatabases)
                {
                    if (allSelected || SelectedSet.Contains(db.Key))
                    {
                        selectedDatabases.Add(db.Value);
                    }
                }
            }
            return selectedDatabases;
        }

        /// <summary>
        /// Same filtering as GetSelectedDatabaseNames, but also drops read-only databases.
        /// </summary>
        public List<IDeviceDatabaseInformation> GetSelectedNotReadOnlyDatabaseName(IDeviceDatabaseList deviceDatabases , Boolean allSelected)
        {
            List<IDeviceDatabaseInformation> notReadOnlyDatabases = new List<IDeviceDatabaseInformation>();

            if (allSelected || SelectedSet != null)
            {
                foreach (var db in deviceDatabases)
                {
                    if (allSelected || SelectedSet.Contains(db.Key))
                    {
                        if (!db.Value.ReadOnly)
                        {
                            notReadOnlyDatabases.Add(db.Value);
                        }
                    }

                }
            }
            return notReadOnlyDatabases;
        }

        /// <summary>
        /// Get databases for quick sync
        /// For devices that support BackupDeviceImageBackupSupported, quick sync should NOT sync "media"
        /// For devices that do NOT support BackupDeviceImageBackupSupported, quick sync should NOT sync "Messages"
        /// </summary>
        public List<IDeviceDatabaseInformation> GetQuickSyncDatabaseNames(IDeviceDatabaseList deviceDatabases)
        {
            List<IDeviceDatabaseInformation> quickSyncDatabases = new List<IDeviceDatabaseInformation>();
            foreach (var db in deviceDatabases)
            {
                if (_model.CurrentDevice.Capabilities.BackupDeviceImageBackupSupported)
                {
                    // The comparison is case-sensitive, so only an exact "media" key is skipped,
                    // and only an exact "Messages" key below.
                    if (string.Compare(db.Key, "media", false) == 0)
                    {
                        // do not update media database for device that supports device media backup
                        continue;
                    }
                }
                else
                {
                    if (string.Compare(db.Key, "Messages", false) == 0)
                    {
                        // do not update message databse for device that does not support device media backup
                        continue;
                    }
                }

                quickSyncDatabases.Add(db.Value);
            }
            return quickSyncDatabases;
        }

        public UInt64 GetSelectedDatabaseSizeTotal(Boolean allDatabases)
        {
            UInt64 totalSize = 0;
            if (_deviceDatabaseList != null)
            {
                // Sums the Size of the selected loaded databases; for example, selected sizes of
                // 100 and 250 give 350.
                List<IDeviceDatabaseInformation> selectedDatabases = GetSelectedDatabaseName(allDatabases);

                selectedDatabases.ForEach(db => totalSize += db.Size);
            }

            return totalSize;
        }
    }
}
