/*
 * Runs a factory reset (secure wipe) of the device behind a device view model, from user
 * confirmation through scheduled device work to a wait for the user to unplug the device. Execute
 * takes a global UI lock and asks for confirmation, ExecuteInternal schedules a restore-type work
 * item, and the scheduler's callback WorkItemComplete performs the wipe and then
 * SecureWipeDisconnect. Every exit path, including a declined confirmation and each failure, ends
 * in FinishOperation, which releases the lock and raises OnComplete. The reboot service filled in
 * by the wipe is the shared state that tells the disconnect loop whether to keep prompting.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Notifications;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Api.Exceptions;
using CalneVio.Services.Device.DeviceReboot;

namespace CalneVio.BackupRestore
{
    public class FactoryResetOperation
    {
        private readonly IDeviceViewModel _deviceVm;

        /// <summary>
        /// Not readonly because Execute keeps a lock that is already held and FinishOperation
        /// disposes and clears it, so null means no lock is held.
        /// </summary>
        private IGlobalOperationUILock _globalUiLock;

        /// <summary>
        /// Raised by FinishOperation with null event args when the operation ends, whether the wipe
        /// ran, the user declined or a step failed.
        /// </summary>
        public EventHandler OnComplete { get; set; }
        /// <summary>
        /// Starts null; SecurityWipeDevice may set it through its ref parameter, and
        /// SecureWipeDisconnect treats a non-null value as still waiting for the device to be
        /// unplugged.
        /// </summary>
        private IDeviceRebootService _rebootService;
        private readonly INotificationsService _notificationService;
        private readonly BackupRestoreViewModel _backupRestoreVm;

        public FactoryResetOperation(IDeviceViewModel deviceVm, BackupRestoreViewModel vm)
        {
            _backupRestoreVm = vm;
            _deviceVm = deviceVm;
            _notificationService = BackupRestoreApplication.Resolver.Resolve<INotificationsService>();
            _rebootService = null;
        }

        private void SecureWipeDisconnect(IDevice device)
        {
            // If the wipe left this null, the loop is skipped and the operation finishes at once.
            while (null != _rebootService)
            {
                // This branch is the only way out of the loop: once the device is gone, the reboot
                // service is disposed and cleared.
                if (null == device || !device.IsAttached)
                {
                    _rebootService.Dispose();
                    _rebootService = null;
                }
                else
                {
                    // The prompt is modal, and off the UI thread it is marshalled with Invoke,
                    // which blocks until the user presses OK. Each loop pass therefore re-checks
                    // attachment only after the dialog closes.
                    if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                    {
                        MessageDialogBox.ShowMessage(Resources.Language.RestoreFactory, Resources.Language.DisconnectDevicePromptHeader, Resources.Language.DisconnectDevicePromptText, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                MessageDialogBox.ShowMessage(Resources.Language.RestoreFactory, Resources.Language.DisconnectDevicePromptHeader, Resources.Language.DisconnectDevicePromptText, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                            }));
                    }
                }
            }
            FinishOperation();
        }

        /// <summary>
        /// Finish the operation and release the global UI lock.
        /// Called from any UI to release the UI lock.
        /// </summary>
        private void FinishOperation()
        {
            // Clearing the field after disposing means a second call does not dispose the same
            // lock twice.
            if (_globalUiLock != null)
            {
                _globalUiLock.Dispose();
                _globalUiLock = null;
            }

            if (OnComplete != null)
            {
                OnComplete(this, null);
            }
        }

        /// <summary>
        /// Execute the factory-reset operation and release the UI when complete.
        /// </summary>
        public void Execute()
        {
            if (null == _globalUiLock)
            {
                // It is possible that we've already got one - this happens when resurrecting the UI.
                _globalUiLock = _deviceVm.AcquireGlobalOperationUILock(true);
                // Without the lock, the operation stops before the confirmation dialog but still
                // raises OnComplete.
                if (null == _globalUiLock)
                {
                    LogService.Logger.WarnFormat("Aborting execute - failed to acquire global UI Lock -- UI should've handled this({0}).", _deviceVm.Device);
                    FinishOperation();
                    return;
                }
            }

            MessageBoxResult response = MessageDialogBox.ShowMessage(Resources.Language.RestoreFactory, Resources.Language.RestoreFactory, Resources.Language.WipConfirmDes,
                MessageBoxImage.Exclamation, MessageBoxButton.YesNo);

            // Any answer other than Yes counts as declining, including closing the dialog.
            if (response != MessageBoxResult.Yes)
            {
                LogService.Logger.InfoFormat("Device ({0}) factory - reset operation is set no execute.", _deviceVm.Device);
                //Selected no for wiping
                FinishOperation();
                return;
            }

            ExecuteInternal();
        }

        /// <summary>
        /// Performs the factory reset.
        /// </summary>
        private void ExecuteInternal()
        {
            LogService.Logger.InfoFormat("Device ({0}) factory-reset operation is executing.", _deviceVm.Device);

            CancellationTokenSource cancellationSource = new CancellationTokenSource();
            BackupRestoreDeviceClient deviceClient = new BackupRestoreDeviceClient("BackupRestore - FactoryResetOperation", "WipeDdevice");

            // WorkItemComplete is passed as the callback. When scheduling succeeds,
            // FinishOperation is not called here and is left to that callback.
            IWorkItem workItem = _deviceVm.Device.WorkFactory.CreateDeviceOperationWorkItem(deviceClient, Resources.Language.RestoreDevice, null,
                TransportType.Auto, true, WorkType.Restore, WorkItemComplete,
                cancellationSource.Token);
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the restore for device ({0}).", _deviceVm.Device);
                if (!_deviceVm.Device.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule restore work for device ({0}) failed.", _deviceVm.Device);
                    _notificationService.Notify(_deviceVm.Device, Resources.Language.WipeDataErrorDesHeader, Resources.Language.WipeErrorDesContent);
                    FinishOperation();
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("The restore work item is not available for device ({0}).", _deviceVm.Device);
                _notificationService.Notify(_deviceVm.Device, Resources.Language.WipeDataErrorDesHeader, Resources.Language.WipeErrorDesContent);
                FinishOperation();
            }
        }

        /// <summary>
        /// Called once work item has been acquired in order to run the WipeDevice workitem asyncrounously.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="device">The device performing the acquisition.</param>
        /// <param name="result">The result of the device acquisition.</param>
        private void WorkItemComplete(IDevice device, object token, DeviceAcquireResult result)
        {
            string logPrefix = string.Format("RestoreOperation WorkItem [{0}] - ", _deviceVm.Device);

            // Any result other than Completed means the device was not acquired, so the operation
            // ends without wiping.
            if (DeviceAcquireResult.Completed != result)
            {
                LogService.Logger.InfoFormat(logPrefix + "Device acquisition failed, result = {0}", result);
                // Device did not complete at this time.
                _notificationService.Notify(_deviceVm.Device, Resources.Language.RestoreErrorDesHeader, Resources.Language.RestoreErrorDesContent);
                FinishOperation();
                return;
            }

            LogService.Logger.InfoFormat(logPrefix + "Wiping device, restoring to factory settings");
            // The wipe result only chooses the log message and notification. In both cases the
            // disconnect wait follows, driven by whatever reboot service the call left in the
            // field.
            if (device.SecurityWipeDevice(token, ref _rebootService))
            {
                LogService.Logger.InfoFormat("Wipe the device ({0}) is done.", device);
            }
            else
            {
                LogService.Logger.InfoFormat("Wipe the device ({0}) is failed.", device);
                _notificationService.Notify(_deviceVm.Device, Resources.Language.WipeDataErrorDesHeader, Resources.Language.WipeErrorDesContent);
            }
            SecureWipeDisconnect(device);
        }
    }

}
