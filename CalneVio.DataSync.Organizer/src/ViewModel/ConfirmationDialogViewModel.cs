/*
 * Prepares what the sync confirmation dialog shows before a sync goes ahead. The constructor turns
 * a MidSyncStatus into three fixed rows of desktop and device counts and wires a cancel command to
 * the SynchEngine. Per-category record lists are converted from the same status on the first read
 * of Summary, and the category getters and visibility flags all read from that cached dictionary.
 * Radio-style boolean setters record which category tab is active, and a double-clicked record is
 * shown in a modal detail dialog through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Common;
using System.Collections.ObjectModel;
using CalneVio.DataSync.Organizer.Model;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class ConfirmationDialogViewModel : ViewModelBase
    {
        #region private state
        /// <summary>
        /// Engine that the cancel command asks to stop the running sync.
        /// </summary>
        SynchEngine _engine;
        /// <summary>
        /// Category of the active tab; null until one of the four selection setters receives true.
        /// </summary>
        private PiCategory? piCategorySelected = null;
        ObservableCollection<SyncTopLevelSummary> topLevelSummary;
        /// <summary>
        /// Status passed to the constructor; its counts fill the top rows and its Summary feeds the
        /// conversion in the Summary getter.
        /// </summary>
        MidSyncStatus synchSummary;
        /// <summary>
        /// Cache for Summary; built on the first read where the source summary exists, then
        /// returned as is.
        /// </summary>
        Dictionary<PiCategory, List<UiSyncStatusRecord>> _summary;
        #endregion
                       
        #region Constructors
        
        public ConfirmationDialogViewModel(MidSyncStatus synchSummary, SynchEngine synchEngine)
        {
            _engine = synchEngine;
            this.synchSummary = synchSummary;
            // The user action is logged before the engine is asked to cancel, so the log entry is
            // written even if the cancel call throws.
            CancelConfiguration = new CommandBase(p =>
            {
                LogService.Logger.InfoFormat("[User UI Activation][Sync Confirmation Dialog]:User cilcked to cancel sync");
                OnCancelNewConfiguration(p);
            });

            // Rows go in a fixed order, additions, deletions, then changes, each with a constant
            // automation id and its counts turned into strings with ToString.
            topLevelSummary = new ObservableCollection<SyncTopLevelSummary>();

            SyncTopLevelSummary row = new SyncTopLevelSummary();
            row.heading = Resources.Language.Additions;
            row.desktopValue = synchSummary.AddedInDesktop.ToString();
            row.deviceValue = synchSummary.AddedInDevice.ToString();
            row.automationId = "AdditionsRow";

            topLevelSummary.Add(row);

            row = new SyncTopLevelSummary();
            row.heading = Resources.Language.Deletions;
            row.desktopValue = synchSummary.DeletedInDesktop.ToString();
            row.deviceValue = synchSummary.DeletedInDevice.ToString();
            row.automationId = "DeletionsRow";

            topLevelSummary.Add(row);

            row = new SyncTopLevelSummary();
            row.heading = Resources.Language.Changes;
            row.desktopValue = synchSummary.ModifiedInDesktop.ToString();
            row.deviceValue = synchSummary.ModifiedInDevice.ToString();
            row.automationId = "ChangesRow";

            topLevelSummary.Add(row);
        }
        private void OnCancelNewConfiguration(object p)
        {
            // Hands cancellation to the engine; the command parameter is not used.
            _engine.CancelSyncAsync();
        }
        #endregion
                
        #region Commands

        public CommandBase CancelConfiguration { get; private set; }

        #endregion

        #region UI bound properties


        /// <summary>
        /// Read-only; it changes only through the four selection setters, which raise this
        /// notification.
        /// </summary>
        public PiCategory? PiTabSelected 
        {
            get
            {
                 return piCategorySelected;

            }
            
        }


        /// <summary>
        /// Radio-button style: setting false is ignored, so only the button turning on changes the
        /// category. Only PiTabSelected is notified; the other selection flags are not raised again
        /// here.
        /// </summary>
        public bool ContactSelected
        {
            get
            {
                return ((PiCategory?)PiCategory.Contact) == piCategorySelected;
            }
            set
            {
                if (value == true)
                {
                    piCategorySelected = PiCategory.Contact;
                    OnPropertyChanged("PiTabSelected");
                }
            }
        }

        public bool CalendarSelected
        {
            get
            {
                return ((PiCategory?)PiCategory.Calendar) == piCategorySelected;
            }
            set
            {
                if (value == true)
                {
                    piCategorySelected = PiCategory.Calendar;
                    OnPropertyChanged("PiTabSelected");
                }
            }
        }

        public bool TasksSelected
        {
            get
            {
                return ((PiCategory?)PiCategory.Task) == piCategorySelected;
            }
            set
            {
                if (value == true)
                {
                    piCategorySelected = PiCategory.Task;
                    OnPropertyChanged("PiTabSelected");
                }
            }
        }

        public bool MemoSelected
        {
            get
            {
                return ((PiCategory?)PiCategory.Memo) == piCategorySelected;
            }
            set
            {
                if (value == true)
                {
                    piCategorySelected = PiCategory.Memo;
                    OnPropertyChanged("PiTabSelected");
                }
            }
        }




        /// <summary>
        /// Hidden when the category has no records, which includes a category missing from the
        /// summary, since the summary getters then return an empty list.
        /// </summary>
        public bool ContactVisible
        {
            get
            {
                
                return (0 == ContactSummary.Count)? false : true;          
            }
        }

        public bool CalendarVisible
        {
            get
            {               
                return (0 == CalendarSummary.Count)? false : true;  
            }
        }

        public bool TasksVisible
        {
            get
            {
                
                return (0 == TasksSummary.Count)? false : true;          
            }
        }

        public bool MemoVisible
        {
            get
            {               
                return (0 == MemoSummary.Count)? false : true;  
            }
        }
        

        /// <summary>
        /// On first read each category's records are sorted using their default ordering and
        /// wrapped with a row number starting at 1 per category. For example, a category with three
        /// records yields rows 1, 2 and 3, and the next category starts again at 1. If the status
        /// has no Summary, null is returned and the build is tried again on the next read.
        /// </summary>
        public Dictionary<PiCategory, List<UiSyncStatusRecord>> Summary
        {

            get
            {
                if (_summary == null)
                {
                    if (synchSummary.Summary != null)
                    {
                        _summary = new Dictionary<PiCategory, List<UiSyncStatusRecord>>();

                        foreach (KeyValuePair<PiCategory, List<SyncStatusRecord>> summaryPair in synchSummary.Summary)
                        {
                            List<SyncStatusRecord> recordList = summaryPair.Value;
                            _summary.Add(summaryPair.Key, new List<UiSyncStatusRecord>());
                            // Sort works on the source list itself, so the lists inside the
                            // MidSyncStatus are reordered too.
                            recordList.Sort();
                            int rowNumber = 1;
                            foreach (SyncStatusRecord record in recordList)
                            {
                                UiSyncStatusRecord newRecord = new UiSyncStatusRecord(record, rowNumber++);
                                _summary[summaryPair.Key].Add(newRecord);
                            }
                        }
                    }
                }
                return _summary;
            }

        }


        /// <summary>
        /// A category absent from the summary gets a new empty list on every read, so items added
        /// to it are not kept; otherwise the cached list is returned.
        /// </summary>
        public List<UiSyncStatusRecord> ContactSummary
        {
            get
            {
                if (!Summary.ContainsKey(PiSynchFacade.PiCategory.Contact))
                {
                    return new List<UiSyncStatusRecord>();
                }
                return Summary[PiSynchFacade.PiCategory.Contact];
            }
        }

        public List<UiSyncStatusRecord> CalendarSummary
        {
            get
            {
                if (!Summary.ContainsKey(PiSynchFacade.PiCategory.Calendar))
                {
                    return new List<UiSyncStatusRecord>();
                }
                return Summary[PiSynchFacade.PiCategory.Calendar];
            }
        }

        public List<UiSyncStatusRecord> TasksSummary
        {
            get
            {
                if (!Summary.ContainsKey(PiSynchFacade.PiCategory.Task))
                {
                    return new List<UiSyncStatusRecord>();
                }
                return Summary[PiSynchFacade.PiCategory.Task];
            }
        }

        public List<UiSyncStatusRecord> MemoSummary
        {
            get
            {
                if (!Summary.ContainsKey(PiSynchFacade.PiCategory.Memo))
                {
                    return new List<UiSyncStatusRecord>();
                }
                return Summary[PiSynchFacade.PiCategory.Memo];
            }
        }

        /// <summary>
        /// Filled once in the constructor; the same collection is returned on every read.
        /// </summary>
        public ObservableCollection<SyncTopLevelSummary> TopLevelSummary
        {
            get
            {
                return topLevelSummary;
            }
        }

        
        #endregion

        #region RowActivation               
        /// <summary>
        /// Runs the dialog code through the dispatcher at Background priority, and Invoke waits
        /// until the modal detail dialog is closed. The detail view model gets the record's fields
        /// and two empty strings. An exception raised through Invoke is logged and not rethrown.
        /// </summary>
        public void confirmationDlg_DoubleClickedEvent(UiSyncStatusRecord UiSyncStatusRecord)
        {
            
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    (System.Threading.SendOrPostCallback) delegate(object arg)
                    {

                        SummaryDetailDialogViewModel vm = new SummaryDetailDialogViewModel(UiSyncStatusRecord.Record.Fields, String.Empty, String.Empty);
                        SummaryDetailDialog dlg = new SummaryDetailDialog();
                        dlg.DataContext = vm;
                        // The active window becomes the owner so the detail dialog stays over it.
                        dlg.Owner = SyncWindowUtility.GetActiveWindow();
                        dlg.ShowDialog();
                        dlg = null;
                    }, null);                

            }
            catch (System.Exception exception)
            {
                LogService.Logger.Error("Exception: ", exception);
            }            
        }
        #endregion

    }

    /// <summary>
    /// Plain row for the top summary table; the internal fields are filled by the confirmation view
    /// model and exposed through read-only getters for binding.
    /// </summary>
    public class SyncTopLevelSummary
    {
        internal string heading;
        internal string desktopValue;
        internal string deviceValue;
        internal string automationId;

        public string Heading
        {
            get
            {
                return heading;
            }
        }

        public string DesktopValue
        {
            get
            {
                return desktopValue;
            }
        }

        public string DeviceValue
        {
            get
            {
                return deviceValue;
            }
        }

        public string AutomationId
        {
            get
            {
                return automationId;
            }
        }
    }

}
