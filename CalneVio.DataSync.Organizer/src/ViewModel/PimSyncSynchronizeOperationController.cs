/*
 * Starts a PIM synchronization for one device and reports the result as desktop notifications.
 * BeginSynchronize checks the profile, takes the global UI lock and then the sync engine token,
 * blocks the device view, and schedules a device work item. When that work item gets the device,
 * DoSynchronize runs the sync operation. It then picks one notification from the operation's
 * errors, abort flag or the saved results summary. The summary helpers turn the per-category
 * counts into detail sections. The engine token, UI lock and view session are released on every
 * exit path: by the failure branches, by the callback's using blocks, or by DoSynchronize's
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Unity;
using CalneVio.Common.Configuration;
using CalneVio.Common.Notifications;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Notification;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.Organizer.ViewModel {
    /// <summary>
    /// A device-independent class that governs the operation of the PimSync Synchronize operation
    /// </summary>
    public class PimSyncSynchronizeOperationController {
        #region Fields (2)
        /// <summary>
        /// Everything the controller reads comes through this model: profile, device, device view
        /// model, manager and engine.
        /// </summary>
        private readonly PimSyncDeviceManagerModel _deviceModel;
        /// <summary>
        /// Passed unchanged to each PimSyncSynchronizeOperation that DoSynchronize builds.
        /// </summary>
        private readonly bool _showConfirmation;
        #endregion Fields

        #region Constructors (1)
        /// <summary>
        /// Constructor
        /// </summary>
        public PimSyncSynchronizeOperationController(PimSyncDeviceManagerModel deviceM, bool showConfirmation) {
            _deviceModel = deviceM;
            _showConfirmation = showConfirmation;
        }
        #endregion Constructors

        /// <summary>
        /// Initializes synchronization on the device and schedules the synchronization work.
        /// If initialization fails, the Synch engine token is also disposed (FR 11551)
        /// </summary>
        /// <returns>False if the global operation UI lock or the sync engine token could not be acquired</returns>
        public bool BeginSynchronize(bool isbackgroundOperation) {
            LogService.Logger.Info("[User UI Activation][Main page]: User clicked on Synchronize button on main page");
            // Each of these three precondition checks shows the generic error and returns true. So
            // a false result only ever means that the UI lock or the engine token could not be
            // taken.
            if (_deviceModel.Profile == null) {
                LogService.Logger.Info("Attempting to synchronize while no profile has been configured");
                //Only way to configure profile is to open the devices configuration window
                //Show notification instead (device need to be registered to do this; FR#8296)
                RaiseGenericError();
                return true;
            }
            // OverallEndpoint is nullable; a profile without a value counts as not configured.
            if (!_deviceModel.Profile.OverallEndpoint.HasValue) {
                LogService.Logger.Debug("Synch cancelled as configuration not set");
                //Show notification instead (device need to be registered to do this; FR#8010)
                RaiseGenericError();
                return true;
            }
            if (!_deviceModel.HasSyncableSection) {
                LogService.Logger.Debug("Synch cancelled as no configution was selected.");
                //Show notification instead (FR#8441)
                RaiseGenericError();
                return true;
            }

            // This token will unlock the UI from this thread!
            IGlobalOperationUILock globalUiLock = _deviceModel.DeviceVM.AcquireGlobalOperationUILock(!isbackgroundOperation); // Foreground operation allow shield
            if (globalUiLock == null) {
                LogService.Logger.WarnFormat("Aborting execute - faield to acquire global UI Lock -- UI should've handled this({0}).", _deviceModel.DeviceVM.Device);
                return false;
            }

            // Taken after the UI lock, so a failure here has to release that lock before
            // returning.
            ISyncEngineToken syncEngineToken = _deviceModel.Manager.AcquireSyncEngineToken(_deviceModel.Device);
            
            if (syncEngineToken == null) {
                LogService.Logger.Info("Aborting sync - sync engine is busy");
                var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                notificationsService.Notify(_deviceModel.Device, Language.PimSyncAbortBusy_Title, Language.PimSyncAbortBusy_Description, null, NotificationSeverity.Error);
                globalUiLock.Dispose();
                return false;
            }

            // A new client, cancellation source and progress view model are made on each call. The
            // cancellation token is only handed to the work item; nothing in this class cancels
            // it.
            var newDeviceClient = new PimSyncDeviceClient();
            var cancelationTokenSource = new CancellationTokenSource();
            var progressVM = new SyncProgressViewModel();

            //block the device view while the synchronization is in progress.
            IDeviceViewControlSession deviceUI = _deviceModel.DeviceVM.GetDeviceViewWireFrameControl();
            var blockingContentVM = new BlockingDeviceProgressContentViewModel(_deviceModel.Device, progressVM);
            deviceUI.BlockView(new BlockedStateCommonViewModel(_deviceModel.Device, blockingContentVM));
                                        
            // The callback gets the device, the device token and the acquire result. It runs only
            // if the work item is scheduled and executed.
            IWorkItem workItem = _deviceModel.Device.WorkFactory.CreateDeviceOperationWorkItem(newDeviceClient, "Syncing PIM Data", progressVM, TransportType.USB_BB, true, WorkType.Sync, (device, token, result) => {
                // When the device could not be acquired, DoSynchronize never runs. The callback
                // therefore releases all three resources itself and adds no notification of its
                // own.
                if (result != DeviceAcquireResult.Success) {
                    LogService.Logger.Error("PIM Sync failed to acquire device.");
                    syncEngineToken.Dispose();
                    globalUiLock.Dispose();
                    deviceUI.Dispose();
                    return;
                }

                // The using blocks release the view session and then the UI lock, even if
                // DoSynchronize throws. The engine token is not covered here; DoSynchronize
                // disposes it in its own finally block, before these blocks close.
                using (globalUiLock) {
                    using (deviceUI) {
                        DoSynchronize(syncEngineToken, progressVM, token);
                    }
                }
            }, cancelationTokenSource.Token);
                        
            // A null work item leads to the same cleanup as a refused schedule.
            if (workItem != null) {
                LogService.Logger.InfoFormat("Scheduling the pim sync work for device ({0}).", _deviceModel.Device);
                // A refused work item never runs its callback, so a failed Schedule releases the
                // engine token, UI lock and blocked view here.
                if (!_deviceModel.Device.WorkScheduler.Schedule(workItem)) {
                    LogService.Logger.ErrorFormat("Schedule pim sync work for device ({0}) failed.", _deviceModel.Device);
                    RaiseGenericError();
                    syncEngineToken.Dispose();
                    globalUiLock.Dispose();
                    deviceUI.Dispose();
                }
            } else {
                LogService.Logger.ErrorFormat("Failed to create work item for pim sync on device {0}", _deviceModel.Device);
                RaiseGenericError();
                syncEngineToken.Dispose();
                globalUiLock.Dispose();                
                deviceUI.Dispose();
            }

            // Also returned when scheduling failed, because the generic error has already been
            // shown.
            return true;
        }
        
        /// <summary>
        /// The same resource string is used for both the title and the description.
        /// </summary>
        private void RaiseGenericError() {
            var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
            notificationsService.Notify(_deviceModel.Device, Language.PimSyncGenericError, Language.PimSyncGenericError, null, NotificationSeverity.Error);
        }

        #region Helper methods
        /// <summary>
        /// Adds up to two sections: one for changes when NumTotal &gt; 0, and one for skipped
        /// records when NumSkipped &gt; 0. It returns true if either was added. Example: NumTotal
        /// 5, NumAddedDevice 2 and NumUpdatedDesktop 3 give a "synced 5" header with two lines, one
        /// for the device and one for the desktop.
        /// </summary>
        private bool GenerateNotificationDetailsForCategory(SyncResultsCategory cat, string categoryItemType, string desktopName, DetailedNotificationMessage notification) {
            bool added = false;
            if (cat.NumTotal > 0) {
                List<string> items = new List<string>();
                // Counts on the device side are labeled with the device's friendly name, and
                // counts on the desktop side with desktopName. Each format gets the count, that
                // side's name and the item type.
                if (cat.NumAddedDevice > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Added, cat.NumAddedDevice, _deviceModel.Device.FriendlyName, categoryItemType));
                }

                if (cat.NumUpdatedDevice > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Updated, cat.NumUpdatedDevice, _deviceModel.Device.FriendlyName, categoryItemType));
                }

                if (cat.NumDeletedDevice > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Deleted, cat.NumDeletedDevice, _deviceModel.Device.FriendlyName, categoryItemType));
                }

                if (cat.NumAddedDesktop > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Added, cat.NumAddedDesktop, desktopName, categoryItemType));
                }

                if (cat.NumUpdatedDesktop > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Updated, cat.NumUpdatedDesktop, desktopName, categoryItemType));
                }

                if (cat.NumDeletedDesktop > 0) {
                    items.Add(string.Format(Language.SyncSummaryItemOp_Deleted, cat.NumDeletedDesktop, desktopName, categoryItemType));
                }

                // If NumTotal is positive but all six counters are zero, the NoDetails placeholder
                // keeps the section from being empty.
                if (items.Count == 0) {
                    items.Add(Language.NoDetails);
                }

                notification.AddDetailSection(string.Format(Language.SyncSummaryItemOp_Synced, cat.NumTotal, _deviceModel.Device.FriendlyName, categoryItemType), items);
                added = true;
            }

            if (cat.NumSkipped > 0) {
                List<string> items = new List<string>();
                // Records with a blank friendly name are left out. If every record is blank,
                // NoDetails is used instead.
                foreach (SynchResultsDetailRecord item in cat.Details) {
                    if (!string.IsNullOrWhiteSpace(item.RecordFriendlyName)) {
                        items.Add(string.Format(Language.SyncSummaryItemSkipped, item.RecordFriendlyName, item.RecordSkipReason, item.RecordSkipSolution));
                    }
                }

                if (items.Count == 0) {
                    items.Add(Language.NoDetails);
                }

                notification.AddDetailSection(string.Format(Language.SyncSummaryItemSkippedTotal, cat.NumSkipped), items);
                added = true;
            }

            return added;
        }

        private DetailedNotificationMessage GenerateNotificationForSummary(SyncResultsSummary summary) {
            // The warning title and severity depend on skips in any category of the summary, not
            // just Contacts and Calendar.
            bool hasSkippedItems = summary.Categories.Any(x => x.NumSkipped > 0);

            var desktopName = _deviceModel.Manager.DesktopVM.DeviceName;

            DetailedNotificationMessage notification = new DetailedNotificationMessage() {
                Target = _deviceModel.DeviceVM.Device,
                Title = hasSkippedItems ? Language.SyncCompleteWithWarningsLabel : Language.SyncCompleteWithoutErrorsLabel,
                Severity = (hasSkippedItems ? NotificationSeverity.Warning : NotificationSeverity.Information)
            };

            bool syncedStuff = false;

            // Contacts
            var contactsCategory = summary.Categories.FirstOrDefault(cat => cat.Category == PiCategory.Contacts);
            // The && short-circuits, so the helper is only called when the category exists in the
            // summary.
            if (contactsCategory != null && GenerateNotificationDetailsForCategory(contactsCategory, Language.SyncSummaryItems_Contacts, desktopName, notification))
                syncedStuff = true;

            // Calendar
            var calendarCategory = summary.Categories.FirstOrDefault(cat => cat.Category == PiCategory.Calendar);
            // Calendar also needs NumTotal > 0. So a calendar category with only skipped records
            // adds no section, while contacts would still get a skipped section.
            if (calendarCategory != null && calendarCategory.NumTotal > 0 && GenerateNotificationDetailsForCategory(calendarCategory, Language.SyncSummaryItems_Calendar, desktopName, notification))
                syncedStuff = true;

            // A "nothing done" section is added when neither category contributed, so the
            // notification never goes out without a body.
            if (!syncedStuff) {
                notification.AddDetailSection(
                    new DetailedNotificationMessage.NotificationDetail(Language.SyncSummaryItem_NothingDone, new List<string>()));
            }

            return notification;
        }

        /// <summary>
        /// On a parse failure, this logs, shows the generic error and returns null. DoSynchronize
        /// then sends no further notification.
        /// </summary>
        private SyncResultsSummary LoadResultsSummary() {
            FilePath filePath = new FilePath(_deviceModel.Engine.SyncSummaryFilePath);
            
            try {
                return SyncSummaryUtil.LoadSyncResults(filePath);
            }
            catch (Exception ex) {
                LogService.Logger.Error("There was an error parsing the summary file", ex);
                RaiseGenericError();
                return null;
            }
        }

        #endregion

        #region PimSync Operation Methods (1)
        /// <summary>
        /// Synchronizes the device.
        /// </summary>
        /// <param name="syncEngineToken">The sync engine token obtained for the operation.  Will be disposed at the end
        /// of the operation, after information about the operation and status has been reported.</param>
        /// <param name="progressViewModel">The view model that reports the synchronization progress</param>
        /// <param name="deviceToken">The token of the acquired device</param>
        private void DoSynchronize(ISyncEngineToken syncEngineToken, SyncProgressViewModel progressViewModel, object deviceToken) {
            try {
                // PimSync Operation Model to synchronize between the device and the desktop
                var desktopName = SimpleConfiguration.GetSetting<string>(PimSynchApplicationManager.UnityContainer, "ApplicationOptions", ConfigurationLevel.GlobalUserSettings, "DesktopName", String.Empty);

                // BeginSession is inside the try block, so the finally block still calls
                // EndSession and disposes the token even if BeginSession throws.
                SyncSessionManager.Instance.BeginSession(_deviceModel.Device, deviceToken, desktopName);

                // One conflict resolution per category. If the profile lists the same category
                // twice, the later configuration overwrites the earlier one.
                Dictionary<PiCategory, TorroraResolutionOptions> resolutions = new Dictionary<PiCategory, TorroraResolutionOptions>();
                var categories = _deviceModel.Profile.GetAllConfigurations();
                foreach (var config in categories) {
                    resolutions[config.Category] = config.ConflictResolution;
                }

                PimSyncSynchronizeOperation model = new PimSyncSynchronizeOperation(_deviceModel.DeviceVM, _deviceModel.Manager.DesktopVM, progressViewModel, resolutions, _showConfirmation);

                // Runs the operation on the work item's thread. The outcome is read from the
                // model's properties once this call returns.
                _deviceModel.ExecuteOperation(syncEngineToken, model);

                // Only one notification is sent, by priority: errors first, then an unexpected
                // error, then an abort, then the success summary. One error gives a plain
                // notification; several give one detail section per error, each with its header
                // and message.
                if (model.Errors.Count > 0) {
                    if (model.Errors.Count == 1) {
                        var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                        notificationsService.Notify(_deviceModel.Device, Language.SyncCompleteWithErrorsLabel, model.Errors[0].Message, null, NotificationSeverity.Error);
                    } else {
                        List<DetailedNotificationMessage.NotificationDetail> details = model.Errors.Select(err => new DetailedNotificationMessage.NotificationDetail(err.Header, new List<string>() { err.Message })).ToList();
                        var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                        notificationsService.Notify(_deviceModel.Device, new DetailedNotificationMessage(details) {
                            Title = Language.SyncCompleteWithErrorsLabel,
                            Target = _deviceModel.DeviceVM.Device,
                            Severity = NotificationSeverity.Error
                        });
                    }
                } else if (model.UnexpectedErrorOccurred) {
                    RaiseGenericError();
                } else if (model.WasAborted) {
                    var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                    notificationsService.Notify(_deviceModel.Device, Language.PimSyncAbortCancelled_Title, Language.PimSyncAbortCancelled_Description, null, NotificationSeverity.Warning);
                } else {
                    // The summary file is read only after a run that had no errors and was not
                    // aborted.
                    var summary = LoadResultsSummary();

                    if (summary != null) {
                        var notification = GenerateNotificationForSummary(summary);

                        var notificationsService = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                        if (notification.DetailSections.Count() == 0) {
                            notificationsService.Notify(_deviceModel.Device, Language.SyncCompleteWithoutErrorsLabel, Language.SyncCompleteWithoutErrorsLabelNoContent, null, NotificationSeverity.Information);
                        } else {
                            notificationsService.Notify(_deviceModel.Device, notification);
                        }
                    }
                }

            }
            finally {
                // EndSession is wrapped so that an exception there is logged and cannot prevent
                // the engine token from being disposed.
                try {
                    SyncSessionManager.Instance.EndSession(_deviceModel.Device, deviceToken);
                } catch (Exception e) {
                    LogService.Logger.Error("Failed to call SyncSessionManager.Instance.EndSession -- " + e);
                }
                // On the scheduled path, this is where the engine token is released. It happens
                // after every notification above has been sent.
                syncEngineToken.Dispose();
                syncEngineToken = null;
            }
        }
        #endregion
    }
}
