/*
 * Lets the user confirm or cancel a set of sync database service changes. The constructor wraps
 * each change that is modified and has a sync database in a SyncDbChangeOptionGroup. The OK
 * command applies every group's chosen action and collects the data types that failed. Both
 * commands set IsCancelled and then raise CompleteEvent, so a listener can read the outcome.
 */
using System;
using System.Collections.Generic;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class MultiServiceSettingViewModel : ViewModelBase
    {
        public CommandBase CancelCommand { get; private set; }
        public CommandBase OkCommand { get; private set; }

        public bool IsCancelled { get; private set; }

        public List<SyncDbChangeOptionGroup> ServiceOptionGroups { get; set; }
        public List<String> SkippedDataTypes { get; private set; }

        public delegate void CompleteEventHandler(object sender);
        public event CompleteEventHandler CompleteEvent;

        public MultiServiceSettingViewModel(List<SyncDbChangeInfo> listDbChanges)
        {
            // Groups are built once, here; later edits to the passed list are not reflected.
            ServiceOptionGroups = new List<SyncDbChangeOptionGroup>();
            // Create and initialize corresponding SyncDbChangeOptionGroup for each SyncDbChangeInfo object
            foreach (SyncDbChangeInfo dbChangeInfo in listDbChanges)
            {
                // Execlude unmodified records from the UI
                if (dbChangeInfo.Change != SyncDbChangeInfo.ChangeType.notModified && dbChangeInfo.GetSyncDb() != null)
                {
                    ServiceOptionGroups.Add(new SyncDbChangeOptionGroup(dbChangeInfo));
                }
            }

            OkCommand = new CommandBase((arg) =>
            {
                try
                {
                    IsCancelled = false;
                    // A failing group does not stop the loop, so later groups are still applied.
                    foreach (SyncDbChangeOptionGroup currentOption in ServiceOptionGroups)
                    {
                        // ApplyChange returns false when the group has no usable selection or the
                        // action could not be set.
                        if (!currentOption.ApplyChange())
                        {
                            SyncDbInfo syncDb = currentOption.DbChangeInfo.GetSyncDb();
                            LogService.Logger.WarnFormat("Service for {0} couldn't be changed", syncDb.ServiceInfo.DataType);
                            // The list is created on the first failure, so it stays null when
                            // every change applied.
                            if (SkippedDataTypes == null)
                            {
                                SkippedDataTypes = new List<string>();
                            }
                            SkippedDataTypes.Add(syncDb.ServiceInfo.DataType);
                        }
                    }
                    CompleteEvent(this);
                }
                catch (Exception ex)
                {
                    // Any exception is logged and not rethrown, so the command never faults the
                    // UI.
                    LogService.Logger.Error(ex);
                }
            });

            CancelCommand = new CommandBase((arg) =>
            {
                try
                {
                    // IsCancelled is set before the event fires so handlers see the final state.
                    IsCancelled = true;
                    CompleteEvent(this);
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error(ex);
                }
            });
        }
    }
}
