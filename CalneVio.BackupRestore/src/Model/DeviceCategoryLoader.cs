/*
 * Loads a device's backup categories, installed applications and free application space, and
 * exposes the outcome as bindable state. Both LoadDeviceData overloads create a fresh Progress and
 * set LOADING before LoadDeviceDataInternal runs. It runs either on the calling thread or from a
 * work item the device scheduler runs once the device is acquired. A load ends in LOADED, with
 * Loaded, DatabaseList and InstalledAppList set and CategoriesReady raised on the WPF dispatcher,
 * or in NO_DATA on any failure. Cancel and ClearCache return the state to NO_LOAD.
 */
using System;
using System.ComponentModel;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.HandheldAgent;
using System.Threading;
using CalneVio.Services.Common.Scheduler;
using CalneVio.BackupRestore.Resources;
using Torrora.Common.Utilities.Events;
using System.Windows;

namespace CalneVio.BackupRestore.Model
{
    public class DeviceCategoryLoader : INotifyPropertyChanged
    {
        #region Private Fields

        private BackupLoadState _backupLoadState;
        private Boolean _loaded = false;

        #endregion Private Fields

        #region Public Events

        public event EventHandler CategoriesReady;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// The setter also raises a change notice for LoadStateMessage, because that text is
        /// derived from this state. It notifies even when the value is unchanged.
        /// </summary>
        public BackupLoadState BackupLoadState
        {
            get { return _backupLoadState; }
            set
            {
                this._backupLoadState = value;
                OnPropertyChanged("BackupLoadState");
                OnPropertyChanged("LoadStateMessage");
            }
        }

        public BackupRestoreProgressViewModel Progress { get; private set; }

        public ulong DeviceFreeSpace { get; set; }
        public IDeviceDatabaseList DatabaseList { get; set; }
        public IInstalledAppList InstalledAppList { get; set; }
        
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public Boolean Loaded
        {
            get { return _loaded; }
            set {
                if (_loaded == value)
                {
                    return;
                }

                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }
        
        /// <summary>
        /// Only LOADING and NO_DATA have a message; LOADED, NO_LOAD and any other state give null.
        /// </summary>
        public String LoadStateMessage
        {
            get
            {
                if (_backupLoadState == BackupLoadState.LOADING)
                {
                    return Language.BackupLoadCategories;
                }
                else if (_backupLoadState == BackupLoadState.NO_DATA)
                {
                    return Language.BackupLoadNoCategories;
                }

                return null;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Runs the load on the calling thread with the caller's token, so the call blocks until
        /// every device query has returned or failed.
        /// </summary>
        public void LoadDeviceData(IDevice device, Object token)
        {
            Progress = new BackupRestoreProgressViewModel();
            BackupLoadState = BackupLoadState.LOADING;
            LoadDeviceDataInternal(device, token);            
        }

        /// <summary>
        /// When synchronous is true, this blocks until the scheduled work item has run. If Schedule
        /// fails, the load ends in NO_DATA and the call returns without waiting.
        /// </summary>
        public void LoadDeviceData(IDevice device, Boolean synchronous = false)
        {
            Progress = new BackupRestoreProgressViewModel();
            BackupLoadState = BackupLoadState.LOADING;

            DefaultDeviceClient client = new DefaultDeviceClient() { Name = "Backup And Restore - Category Loading", Status = "Loading Categories" };
            CancellationToken token = new CancellationToken();

            EventWaitHandle eventWait = null;
            if (synchronous)
            {
                eventWait = new EventWaitHandle(false, EventResetMode.ManualReset);
            }

            // The callback loads only when acquisition succeeds, and otherwise sets NO_DATA.
            // Setting the wait handle in finally releases a synchronous caller on every path
            // through the callback.
            IWorkItem work = device.WorkFactory.CreateDeviceOperationWorkItem(
                client,
                String.Empty,
                null,
                TransportType.USB,
                null,
                WorkType.DeviceReliantRead,
                (IDevice acquiredDevice, Object scheduleToken, DeviceAcquireResult result) =>
                {
                    try
                    {   if (result != DeviceAcquireResult.Success)
                        {
                            LogService.Logger.InfoFormat("Create the backup work item for device ({0}) is failed, result = {1}", device, result);
                            BackupLoadState = BackupLoadState.NO_DATA;
                            return;
                        }
                        LoadDeviceDataInternal(device, scheduleToken);
                    }
                    finally
                    {
                        if (eventWait != null)
                        {
                            eventWait.Set();
                        }
                    }
                },
                token
            );

            if (!device.WorkScheduler.Schedule(work))
            {
                LogService.Logger.Error("Schedule load device category list failed");
                BackupLoadState = BackupLoadState.NO_DATA;
                return;
            }

            if (eventWait != null)
            {
                eventWait.WaitOne();
            }
        }

        /// <summary>
        /// Queries the category list, the installed applications and the device status in that
        /// order. An exception from any of them, including the free-space step after the categories
        /// have arrived, is caught and sets NO_DATA.
        /// </summary>
        private void LoadDeviceDataInternal(IDevice device, Object token)
        {
            try
            {
                var cancelToken = new CancellationTokenSource();
                // Progress must already exist here; both LoadDeviceData overloads create it before
                // calling in.
                var iEventHandler = new DeviceBackupRestoreEventHandler(null, Progress, cancelToken.Token);

                IBackupRestoreDeviceService service = device.GetBackupRestoreService(token, iEventHandler);
                Progress.BackupRestoreService = service;

                LogService.Logger.InfoFormat("Load device ({0}) category list.", device);
                IDeviceDatabaseList deviceCategoryList = service.DeviceDatabases();
                LogService.Logger.InfoFormat("Load device ({0}) category list is finished.", device);

                LogService.Logger.InfoFormat("Load device ({0}) installed application list.", device);
                IInstalledAppList installedAppList = service.InstalledApplications();
                LogService.Logger.InfoFormat("Load device ({0}) installed application list is finished.", device);

                LogService.Logger.InfoFormat("Get device ({0}) free application space.", device);
                IHandheldAgentService hhAgentManager = device.GetHandheldAgentService(token, HandheldAgentLoadType.Internal);
                IDeviceStatus deviceStatus = hhAgentManager.GetDeviceStatus();
                DeviceFreeSpace = deviceStatus.FreeApplicationSpace;
                LogService.Logger.InfoFormat("Get device ({0}) free application space is finished.", device);

                // A null or empty category list counts as no data, even when the other queries
                // succeeded.
                if (deviceCategoryList != null && deviceCategoryList.Count > 0)
                {
                    SetDeviceCategories(deviceCategoryList, installedAppList);
                    BackupLoadState = BackupLoadState.LOADED;
                }
                else
                {
                    LogService.Logger.Error("No category list exposed from device.");
                    BackupLoadState = BackupLoadState.NO_DATA;
                }
            }
            catch (BackupRestoreException ex)
            {
                // BackupRestoreException is logged with its error code, other exceptions are
                // logged whole, and both end in NO_DATA.
                LogService.Logger.ErrorFormat("Load content exception: BackupRestore detail error = {0}, message: {1}", ex.ErrorCode, ex.Message);
                BackupLoadState = BackupLoadState.NO_DATA;
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error("Load content exception", ex);
                BackupLoadState = BackupLoadState.NO_DATA;
            }
        }

        /// <summary>
        /// Building a CategoryErrorList with logging on writes every non-ready, non-system category
        /// to the log. CategoriesReady is queued with BeginInvoke, so handlers run later on the WPF
        /// UI thread, after these properties are set. This needs a running Application.
        /// </summary>
        private void SetDeviceCategories(IDeviceDatabaseList deviceCategoryList, IInstalledAppList installedAppList)
        {
            var errors = new CategoryErrorList (deviceCategoryList, true);
            Loaded = true;
            DatabaseList = deviceCategoryList;
            InstalledAppList = installedAppList;
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Eventer.Raise(this, this.CategoriesReady);
            }));
        }

        /// <summary>
        /// Executes the progress model's cancel command before disposing it and dropping it, then
        /// resets to NO_LOAD.
        /// </summary>
        public void Cancel()
        {
            if (Progress != null)
            {
                Progress.CancelCommand.Execute(null);
                Progress.Dispose();
                Progress = null;
            }
            ClearCache();
            BackupLoadState = BackupLoadState.NO_LOAD;
        }

        /// <summary>
        /// Resets only the load state and Loaded. DatabaseList, InstalledAppList and
        /// DeviceFreeSpace keep their last values.
        /// </summary>
        public void ClearCache()
        {
            BackupLoadState = BackupLoadState.NO_LOAD;
            Loaded = false;
        }

        #endregion Public Methods

        #region Private Methods

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion Private Methods
    }
}
