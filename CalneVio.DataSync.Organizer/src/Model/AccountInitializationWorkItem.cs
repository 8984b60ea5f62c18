/*
 * Runs the one-time PIM account preparation for a device as a long-running work item on the
 * device's scheduler. QueueItem builds an instance that carries the device and profile, wraps it
 * in a device-operation work item and schedules it. Once the device has been acquired, the
 * callback runs Execute, which opens a sync session, creates the account and, only when one was
 * newly created, migrates local contacts. The outcome goes to the caller's completion handler as a
 * Result. Progress and toast text are published through property-change notifications while the
 * item runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Properties;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.BldbGatewayInterface;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// This work item is responsible for creating the PIM sync account on the device if needed.
    /// It is queued whenever the device's USB connection becomes available.
    /// </summary>
    internal class AccountInitializationWorkItem : IDeviceClient, ISchedulerClient, INotifyProgress, INotifyPropertyChanged
    {
        /// <summary>
        /// Outcome given to the completion handler. Success means an account was created and
        /// contacts were migrated. DidNothing means account creation succeeded but created nothing.
        /// Failed covers every other path, including device-acquisition failure, scheduling failure
        /// and exceptions.
        /// </summary>
        public enum Result
        {
            Success,
            Failed,
            DidNothing
        }

        /// <summary>
        /// Device and Profile are set only through the object initializer in QueueItem.
        /// </summary>
        public IDevice Device { get; private set; }
        public SynchProfile Profile { get; private set; }

        /// <summary>
        /// Returns false for every id and leaves v unchanged.
        /// </summary>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        public string Status
        {
            get
            {
                return "Preparing PIM account";
            }
        }

        public string Name
        {
            get
            {
                return "AccountInitializationWorkItem";
            }
        }

        /// <summary>
        /// The completion handler can run on two different threads. If the work item cannot be
        /// created or scheduled, it is called synchronously on the caller's thread. After the work
        /// item has run, it is posted to the WPF dispatcher. A null handler is allowed and is
        /// skipped.
        /// </summary>
        public static void QueueItem(IDevice device, SynchProfile profile, Action<Result> completionHandler)
        {
            AccountInitializationWorkItem workItemConcrete = new AccountInitializationWorkItem() { Profile = profile, Device = device };

            CancellationTokenSource cts = new CancellationTokenSource();
            // The same instance fills two argument positions. The lambda runs after the scheduler
            // has tried to acquire the device over the Connected transport, and result tells it
            // whether acquisition succeeded.
            IWorkItem item = device.WorkFactory.CreateDeviceOperationWorkItem(
                    workItemConcrete,
                    "Preparing PIM accounts",
                    workItemConcrete,
                    TransportType.Connected,
                    true,
                    WorkType.LongRunning,
                    (d2, token, result)
                        =>
                    {
                        // ret starts as Failed, so both an acquisition failure and a caught
                        // exception report Failed.
                        Result ret = Result.Failed;
                        try
                        {
                            if (result != DeviceAcquireResult.Success)
                            {
                                LogService.Logger.Error("PIM Sync - account-prep failed to acquire device.");
                            }
                            else
                            {
                                ret = workItemConcrete.Execute(token);
                            }
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.Error("Unexpected exception '" + e + "'");
                            ret = Result.Failed;
                        }

                        // The handler is posted to the UI thread's dispatcher. Because ret is
                        // captured, the handler sees the final outcome of the try block.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                if (completionHandler != null)
                                {
                                    completionHandler(ret);
                                }
                            }));
                    },
                    cts.Token);

            if (item != null)
            {
                LogService.Logger.InfoFormat("Scheduling the pim sync account-prep work for device ({0}).", device);
                // When Schedule returns false the callback above never runs, so the handler is
                // told Failed here instead.
                if (device.WorkScheduler.Schedule(item) == false)
                {
                    LogService.Logger.ErrorFormat("Schedule pim sync account-prep work for device ({0}) failed.", device);

                    if (completionHandler != null)
                    {
                        completionHandler(Result.Failed);
                    }
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("Failed to create work item for pim sync account-prep on device {0}", device);

                if (completionHandler != null)
                {
                    completionHandler(Result.Failed);
                }
            }
        }

        /// <summary>
        /// Maps the session steps to a Result. CreateAccount returning false gives Failed. Success
        /// with nothing created gives DidNothing. A new account gives Success only if
        /// MigrateLocalContacts also succeeds. Any exception gives Failed.
        /// </summary>
        private Result Execute(object token)
        {
            string desktopName = SimpleConfiguration.GetSetting<string>(PimSynchApplicationManager.UnityContainer, "ApplicationOptions", 
                ConfigurationLevel.Machine, "DesktopName", String.Empty);

            // Progress is stored as a fraction, not a percent: 25 completed of 100 total gives
            // 0.25. Events in any state other than Preparing or Syncing are ignored. If
            // TotalRecords is zero, the double division yields NaN or infinity rather than
            // throwing.
            EventHandler<SyncProgressEventArgs> progressHandler = (s, ea) =>
            {
                if (ea.State == ProgressState.Preparing || ea.State == ProgressState.Syncing)
                {
                    ProgressPercentage = ea.CompletedRecords / (double)ea.TotalRecords;
                }
            };

            // The handler is attached before BeginSession so progress from the whole session is
            // seen. The finally block detaches it so the singleton's event no longer references
            // this item.
            SyncSessionManager.Instance.ProgressUpdate += progressHandler;
            SyncSessionManager.Instance.BeginSession(Device, token, desktopName);
            try
            {
                ToastDescription = Language.PrepareAccountToastDescription;
                bool wasCreated;
                bool success = SyncSessionManager.Instance.CreateAccount(out wasCreated);
                if (success == false)
                {
                    return Result.Failed;
                }

                // No account was created, so contact migration is skipped.
                if (wasCreated == false)
                {
                    return Result.DidNothing;
                }

                if (wasCreated == true && SyncSessionManager.Instance.MigrateLocalContacts() == false)
                {
                    return Result.Failed;
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                // The exception is logged at debug level only, and control continues to the Failed
                // return after the finally block.
                LogService.Logger.Debug("Failed to initialize PIM sync account.", ex);
            }
            finally
            {
                // EndSession runs on every exit, including the early returns, and before the
                // progress handler is removed.
                SyncSessionManager.Instance.EndSession(Device, token);
                SyncSessionManager.Instance.ProgressUpdate -= progressHandler;
            }

            return Result.Failed;
        }

        /// <summary>
        /// The scheduler is told this item cannot be cancelled; Cancel has an empty body.
        /// </summary>
        public bool CanBeCancelled
        {
            get { return false; }
        }

        public void Cancel(object sender)
        {
        }

        public string Description
        {
            get { return "Description"; }
        }

        public string DescriptionBody
        {
            get { return "DescriptionBody"; }
        }

        public string Details
        {
            get { return "Details"; }
        }

        public long EstimatedTimeToCompletion
        {
            get { return 0L; }
        }


        double m_progressPercentage;
        /// <summary>
        /// Every assignment raises PropertyChanged, even when the value is unchanged, so each
        /// qualifying progress event produces one notification.
        /// </summary>
        public double ProgressPercentage
        {
            get { return m_progressPercentage; }
            set
            {
                m_progressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }

        public double ProgressWeight
        {
            get { return 1.0; }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        private string m_toastDescription;
        /// <summary>
        /// Set at the start of Execute from the localized resource string, and raises
        /// PropertyChanged on each set.
        /// </summary>
        public string ToastDescription
        {
            get { return m_toastDescription; }
            set { m_toastDescription = value; OnPropertyChanged("ToastDescription"); }
        }
    }
}
