/*
 * Turns two caller-supplied callbacks, one that backs up data and one that restores it onto a
 * device, into task view models that share one progress view model. Each task view model is built
 * on first access and reused afterwards. The restore task passes TargetDevice as it stands when
 * the task runs, so SetTargetDevice has to be called before restore starts or the callback
 * receives null. The headline, the description and the options view model are fixed localized text
 * or a lazily built instance.
 */
using System;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.Services.Device;
using CalneVio.Services.Tasks;

namespace CalneVio.DataSync.Organizer.ViewModel.DeviceSwitch
{
    internal class ForeignDataMigrationHandler : IForeignDataMigrationHandler
    {
        /// <summary>
        /// The callbacks do the actual work, and both receive the same progress view model that the
        /// task view models are built with.
        /// </summary>
        public delegate void BackupDelegate(SyncProgressViewModel progressViewModel);
        public delegate void RestoreDelegate(SyncProgressViewModel progressViewModel, IDevice device);

        private SyncProgressViewModel ProgressViewModel
        {
            get;
            set;
        }

        private BackupDelegate BackupHandler
        {
            get;
            set;
        }

        private RestoreDelegate RestoreHandler
        {
            get;
            set;
        }

        public ForeignDataMigrationHandler(SyncProgressViewModel progressViewModel, BackupDelegate backupHandler, RestoreDelegate restoreHandler)
        {
            ProgressViewModel = progressViewModel;
            BackupHandler = backupHandler;
            RestoreHandler = restoreHandler;
        }

        public string DataSourceHeadline
        {
            get
            {
                return Language.OldDeviceNotGallaViaHeadline;
            }
        }

        public string DataSourceDescription
        {
            get
            {
                return Language.OldDeviceNotGallaViaDescription;
            }
        }

        private ForeignDeviceConnectionViewModel _dataOptionsViewModel;
        /// <summary>
        /// Created on first read and returned unchanged on every later read.
        /// </summary>
        public ViewModelBase DataOptionsViewModel
        {
            get
            {
                if (_dataOptionsViewModel == null)
                {
                    _dataOptionsViewModel = new ForeignDeviceConnectionViewModel();
                }
                return _dataOptionsViewModel;
            }
        }

        private TaskViewModel _backupDataTaskViewModel;
        public TaskViewModel BackupDataTaskViewModel
        {
            get
            {
                // The task holds a single operation whose lambda reads BackupHandler and
                // ProgressViewModel when it runs, not when the task is built.
                if (_backupDataTaskViewModel == null)
                {
                    Task exportTask = new Task(Language.ForeignDataBackupTaskName);
                    exportTask.AddOperation(new Operation(() =>
                    {
                        BackupHandler(ProgressViewModel);
                    }));

                    _backupDataTaskViewModel = new TaskViewModel(exportTask,
                        ProgressViewModel);
                }
                return _backupDataTaskViewModel;
            }
        }

        private TaskViewModel _restoreDataTaskViewModel;
        public TaskViewModel RestoreDataTaskViewModel
        {
            get
            {
                if (_restoreDataTaskViewModel == null)
                {
                    // TargetDevice is read inside the operation, so a device set after this
                    // property is first read is still the one the restore callback gets.
                    Task restoreTask = new Task(Language.ForeignDataRestoreTaskName);
                    restoreTask.AddOperation(new Operation(() =>
                    {
                        RestoreHandler(ProgressViewModel, TargetDevice);
                    }));

                    _restoreDataTaskViewModel = new TaskViewModel(restoreTask,
                        ProgressViewModel);
                }
                return _restoreDataTaskViewModel;
            }
        }

        public bool SetTargetDevice(Object targetDevice)
        {
            // A null argument fails the is-check too and throws. Any IDevice passes, so the method
            // returns true whenever it does not throw.
            if (targetDevice is IDevice)
            {
                TargetDevice = targetDevice as IDevice;
                return TargetDevice != null;
            }
            else
            {
                throw new ArgumentException("Target device must be an IDevice object", "targetDevice");
            }
        }

        public CalneVio.Services.Device.IDevice TargetDevice
        {
            get;
            private set;
        }
    }
}
