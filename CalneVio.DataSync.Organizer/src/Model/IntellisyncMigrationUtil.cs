/*
 * Copies legacy Intellisync sync settings, read into ConfigurationData sections, onto the
 * organizer's sync configurations for the connected device. InitializeConfigObject must run first:
 * it builds one SyncSectionViewModel per configuration in the profile, and
 * MigrateIntellisyncSettings does nothing while that list is null. Migration walks each legacy
 * section. For calendar, tasks, contacts and memos whose device database status is Normal, it
 * finds the matching section view model, selects the endpoint and direction the section names,
 * applies that category's filter and reconfigures. Each successful section sets a flag, the
 * combined flags drive the main view model's notification state, and the source file is then
 * renamed.
 */
using System;
using System.IO;
using System.Collections.Generic;

using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using DbStatus = CalneVio.DataSync.Organizer.ViewModel.SyncDbStatus;

namespace CalneVio.DataSync.Organizer.Model
{
    internal class IntellisyncMigrationUtil
    {


        /// <summary>
        /// Profile whose configurations are read in InitializeConfigObject and passed into every
        /// view model built here; a null profile makes InitializeConfigObject return early.
        /// </summary>
        SynchProfile _synchProfile = null;
        SynchEngine _syncEngine = null;
        /// <summary>
        /// Parsed legacy settings; MigrateIntellisyncSettings iterates its Sections.
        /// </summary>
        ConfigurationData _intelliSyncdata = null;
        MainViewModel _mainViewModel = null;
        /// <summary>
        /// One view model per profile configuration, filled by InitializeConfigObject; it stays
        /// null until then, which makes MigrateIntellisyncSettings return without doing anything.
        /// </summary>
        List<SyncSectionViewModel> configurationList = null;




        /// <summary>
        /// Accumulated flags of the categories migrated so far. It starts as None in the
        /// constructor and is never reset, so a second MigrateIntellisyncSettings call on the same
        /// instance ORs onto the earlier result.
        /// </summary>
        private IntellisyncSections IntellisyncMigratedSections { get; set; }



        /// <summary>
        /// Only stores its arguments; no configuration list exists until InitializeConfigObject is
        /// called.
        /// </summary>
        public IntellisyncMigrationUtil(MainViewModel mainViewModel, SynchProfile synchProfile, SynchEngine syncEngine, ConfigurationData intellySyncdata)
        {
            _synchProfile = synchProfile;
            _syncEngine = syncEngine;
            _intelliSyncdata = intellySyncdata;
            _mainViewModel = mainViewModel;
            IntellisyncMigratedSections = IntellisyncSections.None;
        }

        /// <summary>
        /// Rebuilds the configuration list on every call. When there is no profile or no device
        /// database info it returns first and leaves any earlier list, or null, in place, because
        /// each section view model needs that device info.
        /// </summary>
        public void InitializeConfigObject()
        {
            if (_synchProfile == null)
            {
                return;
            }

            if (_mainViewModel.CurrentDeviceDataBaseInfo == null)
            {
                return;
            }

            // A fresh list replaces any earlier one, so repeated calls do not add duplicate
            // entries.
            this.configurationList = new List<SyncSectionViewModel>();

            ICollection<IBasicSynchConfiguration> configurations = _synchProfile.GetAllConfigurations();
            foreach (IBasicSynchConfiguration bsConfig in configurations)
            {
                // Each configuration's component is used as the key into CurrentDeviceDataBaseInfo
                // to pick that category's database info for the new view model.
                this.configurationList.Add(
                    new SyncSectionViewModel(bsConfig,
                                             null, /*mainview Model*/
                                             _mainViewModel.CurrentDeviceDataBaseInfo[bsConfig.Component],
                                             _syncEngine,
                                             _synchProfile,
                                             _mainViewModel.OnError,
                                             null));
            }//end foreach
        }//end InitializeConfigObject
        

        /// <summary>
        /// Applies every legacy section to the matching configuration and publishes the outcome on
        /// the main view model; IntelliSyncFilePath may be null, in which case no file is renamed.
        /// </summary>
        public void MigrateIntellisyncSettings(string IntelliSyncFilePath)
        {
            if (this.configurationList == null)
            {
                return;
            }
            // Cleared for the duration of the migration and set back to true at the end, whether
            // or not any section migrated.
            _mainViewModel.IntellisyncSettingsMigrated = false;

            bool bMigrated = false;
            foreach (var section in _intelliSyncdata.Sections)
            {
                // Reset per section so a success in one category cannot mark the next one;
                // sections with any other data type fall through the switch untouched.
                bMigrated = false;
                switch (section.DataType)
                {
                    case IlsDataType.Calendar:

                        // A category is configured only when its device database reports Normal;
                        // otherwise bMigrated stays false and no flag is set.
                        if (_mainViewModel.CurrentDeviceDataBaseInfo[PiCategory.Calendar].DbStatus == DbStatus.Normal)
                        {
                            bMigrated = ConfigureCalendarOptions(section);
                        }

                        if (bMigrated)
                        {
                            // Flags combine across sections, e.g. a file whose calendar and tasks
                            // sections both succeed ends with Calendar | Tasks.
                            this.IntellisyncMigratedSections |= IntellisyncSections.Calendar;
                        }
                        break;


                    case IlsDataType.Tasks:
                        if (_mainViewModel.CurrentDeviceDataBaseInfo[PiCategory.Task].DbStatus == DbStatus.Normal)
                        {
                            bMigrated = ConfigureTaskOptions(section);
                        }

                        if (bMigrated)
                        {
                            this.IntellisyncMigratedSections |= IntellisyncSections.Tasks;
                        }
                        break;
                    case IlsDataType.Contacts:

                        if (_mainViewModel.CurrentDeviceDataBaseInfo[PiCategory.Contact].DbStatus == DbStatus.Normal)
                        {
                            bMigrated = ConfigureContactsOptions(section);
                        }

                        if (bMigrated)
                        {
                            this.IntellisyncMigratedSections |= IntellisyncSections.Contacts;
                        }
                        break;

                    case IlsDataType.Memos:

                        if (_mainViewModel.CurrentDeviceDataBaseInfo[PiCategory.Memo].DbStatus == DbStatus.Normal)
                        {
                            bMigrated = ConfigureMemoOptions(section);
                        }

                        if (bMigrated)
                        {
                            this.IntellisyncMigratedSections |= IntellisyncSections.Memos;
                        }
                        break;
                }
            }

            // With no successful section there is nothing to verify, so both notification
            // indicators are turned off and the published section flags are left as they were.
            if (this.IntellisyncMigratedSections == IntellisyncSections.None)
            {
                _mainViewModel.IsIntellisyncMigrationVerificationNotificationPopupRequired = false;
                _mainViewModel.IsSplatOnNavigationIconRequired = false;
            }
            else
            {
                // The combined flags are handed to the main view model as an int so the dashboard
                // can tell which categories were migrated.
                _mainViewModel.IsIntellisyncMigrationVerificationNotificationPopupRequired = true;
                _mainViewModel.IsSplatOnNavigationIconRequired = true;
                //Notify the dashboard about the Successful MIGRATION
                _mainViewModel.IntellisyncMigratedSections = (int)this.IntellisyncMigratedSections;
            }

            _mainViewModel.IntellisyncSettingsMigrated = true;

            // if we are migrating, make sure the intellisync file gets renamed so we don't import the same file
            // repeatedly.
            if (IntelliSyncFilePath != null && File.Exists(IntelliSyncFilePath))
            {
                try
                {
                    // File.Move throws if a file with the .bak name already exists or the move
                    // otherwise fails; the error is only logged, so the migration still counts as
                    // finished.
                    File.Move(IntelliSyncFilePath, IntelliSyncFilePath + ".bak");
                }
                catch (Exception ex)
                {
                    LogService.Logger.ErrorFormat("Unable to rename Intellisync file: {0}", ex.Message);
                }
            }
                
        }//end MigrateIntellisyncSettings

        /// <summary>
        /// Applies a calendar section to the first configuration whose component is Calendar and
        /// reports whether an endpoint could be selected. Returns false for a non-calendar section
        /// or when no calendar configuration exists.
        /// </summary>
        private bool ConfigureCalendarOptions(IlsSectionData section)
        {
            if (section.DataType != IlsDataType.Calendar)
            {
                return false;
            }

            bool bConfigured = false;

            foreach (var sectionViewModel in this.configurationList)
            {
                if (sectionViewModel.Configuration.Component == PiCategory.Calendar)
                {
                    SyncConfigViewModel syncConfigVM = new SyncConfigViewModel(sectionViewModel,
                                                                               _syncEngine,
                                                                               _synchProfile,
                                                                               null);

                    // Without a matching endpoint the loop stops here, leaving the date range,
                    // direction and selection of the configuration unchanged.
                    SetOrganizerTypeAndOperation(section, ref bConfigured, syncConfigVM);
                    if (!bConfigured)
                    {
                        break;
                    }
                    // Only FutureOnlyDates turns future-only syncing on; every other range type
                    // turns it off.
                    syncConfigVM.SyncOnlyFutureEvents = (section.DateRangeType == IlsDateRangeType.FutureOnlyDates);
                    // Executed only after endpoint, direction and filter are set on the view
                    // model; every category passes the same false argument.
                    syncConfigVM.Reconfigure.Execute(false);

                    // The legacy section's checked state decides whether this category is selected
                    // in the profile configuration.
                    sectionViewModel.Configuration.Selected = section.IsSelected;
                    

                    // Only the first calendar configuration in the list is touched.
                    break;
                }
            }

            return bConfigured;
        }

        /// <summary>
        /// Same flow as the calendar case for contacts, with no extra filter before reconfiguring.
        /// </summary>
        private bool ConfigureContactsOptions(IlsSectionData section)
        {
            if (section.DataType != IlsDataType.Contacts)
            {
                return false;
            }

            bool bConfigured = false;


            foreach (var sectionViewModel in this.configurationList)
            {
                if (sectionViewModel.Configuration.Component == PiCategory.Contact)
                {
                    SyncConfigViewModel syncConfigVM = new SyncConfigViewModel(sectionViewModel,
                                                                               _syncEngine,
                                                                               _synchProfile,
                                                                               null);

                    SetOrganizerTypeAndOperation(section, ref bConfigured, syncConfigVM);
                    if (!bConfigured)
                    {
                        break;
                    }

                    syncConfigVM.Reconfigure.Execute(false);

                    sectionViewModel.Configuration.Selected = section.IsSelected;
                    break;
                }
            }

            return bConfigured;
        }

        /// <summary>
        /// Same flow as the calendar case for tasks; the only extra setting is the completed-task
        /// filter.
        /// </summary>
        private bool ConfigureTaskOptions(IlsSectionData section)
        {
            if (section.DataType != IlsDataType.Tasks)
            {
                return false;
            }

            bool bConfigured = false;

            foreach (var sectionViewModel in this.configurationList)
            {
                if (sectionViewModel.Configuration.Component == PiCategory.Task)
                {
                    SyncConfigViewModel syncConfigVM = new SyncConfigViewModel(sectionViewModel,
                                                                               _syncEngine,
                                                                               _synchProfile,
                                                                               null);

                    SetOrganizerTypeAndOperation(section, ref bConfigured, syncConfigVM);
                    if (!bConfigured)
                    {
                        break;
                    }

                    // Set the filter based on intellisync setting
                    syncConfigVM.SyncOnlyPendingTasks = !section.IncludeCompletedTasks;
                    // A section with IncludeCompletedTasks false gives SyncOnlyPendingTasks true,
                    // and true gives false.
                    syncConfigVM.Reconfigure.Execute(false);

                    sectionViewModel.Configuration.Selected = section.IsSelected;
                    break;
                }
            }

            return bConfigured;
        }

        /// <summary>
        /// Same flow as the calendar case for memos, with no extra filter before reconfiguring.
        /// </summary>
        private bool ConfigureMemoOptions(IlsSectionData section)
        {

            if (section.DataType != IlsDataType.Memos)
            {
                return false;
            }

            bool bConfigured = false;

            foreach (var sectionViewModel in this.configurationList)
            {
                if (sectionViewModel.Configuration.Component == PiCategory.Memo)
                {
                    SyncConfigViewModel syncConfigVM = new SyncConfigViewModel(sectionViewModel,
                                                                               _syncEngine,
                                                                               _synchProfile,
                                                                               null);

                    SetOrganizerTypeAndOperation(section, ref bConfigured, syncConfigVM);
                    if (!bConfigured)
                    {
                        break;
                    }

                    syncConfigVM.Reconfigure.Execute(false);

                    sectionViewModel.Configuration.Selected = section.IsSelected;
                    break;
                }
            }

            return bConfigured;

        }

        /// <summary>
        /// Maps the legacy organizer type to one of the view model's available services and sets
        /// the sync direction only when one is found. success is reset to false first, so the
        /// caller sees false for a null view model or service list, an organizer type without a
        /// case, or an endpoint absent from AvailableServices.
        /// </summary>
        private void SetOrganizerTypeAndOperation(IlsSectionData section, ref bool success, SyncConfigViewModel syncConfigVM)
        {
            success = false;
            if ((syncConfigVM == null) ||
                (syncConfigVM.SelectedService == null) ||
                (syncConfigVM.AvailableServices == null))
            {
                return;
            }

            SyncConfig originalSyncConfig = null;
            switch (section.OrganizerType)
            {
                case IlsOrganizerType.GroupWise:
                    // Find returns the first service with that endpoint, or null when none is
                    // offered for this category.
                    originalSyncConfig = syncConfigVM.AvailableServices.Find(x => (x.endpoint == Endpoint.GroupWise));
                    if (originalSyncConfig != null)
                    {
                        syncConfigVM.SelectedService = originalSyncConfig;
                        success = true;
                    }

                    break;
                case IlsOrganizerType.LotusNotes:
                    originalSyncConfig = syncConfigVM.AvailableServices.Find(x => (x.endpoint == Endpoint.LotusNotes));
                    if (originalSyncConfig != null)
                    {
                        syncConfigVM.SelectedService = originalSyncConfig;
                        success = true;
                    }

                    break;
                case IlsOrganizerType.MicrosoftOutlook:
                    originalSyncConfig = syncConfigVM.AvailableServices.Find(x => (x.endpoint == Endpoint.Outlook));
                    if (originalSyncConfig != null)
                    {
                        syncConfigVM.SelectedService = originalSyncConfig;
                        success = true;
                    }

                    break;
                // OutlookExpress sections map to the Win32PlainContact endpoint.
                case IlsOrganizerType.OutlookExpress:
                    originalSyncConfig = syncConfigVM.AvailableServices.Find(x => (x.endpoint == Endpoint.Win32PlainContact));
                    if (originalSyncConfig != null)
                    {
                        syncConfigVM.SelectedService = originalSyncConfig;
                        success = true;
                    }

                    break;
                case IlsOrganizerType.Yahoo:
                    originalSyncConfig = syncConfigVM.AvailableServices.Find(x => (x.endpoint == Endpoint.Yahoo));
                    if (originalSyncConfig != null)
                    {
                        syncConfigVM.SelectedService = originalSyncConfig;
                        success = true;
                    }

                    break;
            }

            if (success)
            {
                // Example: LotusNotes with Import selects the Endpoint.LotusNotes service and sets
                // Import; an operation type without a case keeps the existing direction, yet
                // success stays true.
                switch (section.OperationType)
                {
                    case IlsOperationType.Export:

                        syncConfigVM.SynchDirectionUI = SynchDirectionUI.Export;
                        
                        break;
                    case IlsOperationType.Import:

                        syncConfigVM.SynchDirectionUI = SynchDirectionUI.Import;
                        
                        break;
                    case IlsOperationType.Synchronize:

                        syncConfigVM.SynchDirectionUI = SynchDirectionUI.TwoWay;
                        
                        break;
                    default:
                        break;
                }
            }
        }
    }//end class
}//end namespace
