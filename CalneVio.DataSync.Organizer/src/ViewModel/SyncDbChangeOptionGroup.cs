using System;
using System.Collections.Generic;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// One group in the service-change dialog for a single data type's database change, with either
    /// a single default option or a choice list.
    /// </summary>
    public class SyncDbChangeOptionGroup
    {
        /// <summary>
        /// Actual database change.
        /// </summary>
        internal SyncDbChangeInfo DbChangeInfo { get; set; }

        /// <summary>
        /// Localized data type name which is used to present UI messages.
        /// 
        /// Examples:
        ///     Your {DataType} sync has changed.
        ///     Your {DataType} sync has switched to ...
        /// </summary>
        public String DataType { get; private set; }

        /// <summary>
        /// A message to be presented when the configured service can not be found or for other
        /// reasons.
        /// </summary>
        public String ServiceChangedDescription { get; private set; }

        /// <summary>
        /// Default action for the current service if the previously used service
        /// can not be found or is not available.
        /// </summary>
        public SyncDbChangeOption DefaultServiceOption { get; private set; }

        /// <summary>
        /// This is required for simple case, where there is no choice between two
        /// alternatives but rather only one alternative.
        /// For example: DefaultServiceOption or (PreviousServiceOption and DefaultServiceOption)
        /// </summary>
        public Boolean UseDefaultServiceOption { get; set; }

        /// <summary>
        /// Alternative to selecting the current service, is to select the previously
        /// used one.
        /// Not used in all scenarios. For example when the current service is a new one
        /// then it can't be disabled, but when the service is being removed, then the current service
        /// should be an option to select along with the previous service.
        /// </summary>
        public List<SyncDbChangeOption> AvailableServiceOptions { get; private set; }

        /// <summary>
        /// UI property mapping of the selected item (options in a group).
        /// </summary>
        public Int32 SelectedOptionIndex { get; set; }

        internal SyncDbChangeOptionGroup(SyncDbChangeInfo syncDbChangeInfo)
        {
            DbChangeInfo = syncDbChangeInfo;

            // GetSyncDb must not return null here; the caller filters out null databases before
            // building a group.
            SyncDbInfo dbInfo = DbChangeInfo.GetSyncDb();

            // update data type name
            if (dbInfo.ServiceInfo.DataType == SyncDbDataType.AddressBook)
            {
                DataType = String.Format(Language.SyncDbService, Language.PiCategory_Contact);
            }
            else if (dbInfo.ServiceInfo.DataType == SyncDbDataType.Calendar)
            {
                DataType = String.Format(Language.SyncDbService, Language.PiCategory_Calendar);
            }
            else if (dbInfo.ServiceInfo.DataType == SyncDbDataType.Memos)
            {
                DataType = String.Format(Language.SyncDbService, Language.PiCategory_Memo);
            }
            else if (dbInfo.ServiceInfo.DataType == SyncDbDataType.Tasks)
            {
                DataType = String.Format(Language.SyncDbService, Language.PiCategory_Tasks);
            }
            else
            {
                // Only contacts, calendar, memos and tasks are handled; any other data type makes
                // construction fail.
                throw new ArgumentException("Unknown data type");
            }

            // There is only a message for the case where the previous service was NOT found. There might
            // be other cases when this message can be displayed.
            if (DbChangeInfo.Change == SyncDbChangeInfo.ChangeType.ServiceNotFound)
            {
                UseDefaultServiceOption = true;

                // Compose messages
                ServiceChangedDescription = String.Format(
                    String.IsNullOrEmpty(DbChangeInfo.PreviousServiceName) ? Language.SyncDbServiceUnknown : Language.SyncDbServiceNotFound,
                    GetServiceDisplayName(DbChangeInfo.PreviousServiceName));
                DefaultServiceOption = new SyncDbChangeOption(
                    String.Format(
                        String.IsNullOrEmpty(DbChangeInfo.DefaultServiceName) ? Language.SyncDbServiceSwitchDefaultUnknown : Language.SyncDbServiceSwitchDefault,
                        DataType, 
                        GetServiceDisplayName(DbChangeInfo.DefaultServiceName)), 
                    SyncDbChangeInfo.ActionType.UseDefault,
                    // If the default (new) service is readonly - it's self already has a warning, so we don't need to show another
                    !DbChangeInfo.DefaultService.ReadOnly);
            }
            else
            {
                if (DbChangeInfo.Change == SyncDbChangeInfo.ChangeType.ServiceSwtiched)
                {
                    // The previously used service will always be an option unless the previous addin is not available.
                    // Where the previous service was the default one
                    AvailableServiceOptions = new List<SyncDbChangeOption>()
                    {
                        new SyncDbChangeOption(
                            String.Format(Language.SyncDbServiceUsePrevious,
                            GetServiceDisplayName(DbChangeInfo.PreviousServiceName)), 
                            SyncDbChangeInfo.ActionType.UsePrevious,
                            // If the previous service is readonly it's self already has a warning, so we don't need to show another
                            !DbChangeInfo.PreviousService.ReadOnly),
                        new SyncDbChangeOption(
                            String.Format(
                            Language.SyncDbServiceUseCurrent,
                            GetServiceDisplayName(DbChangeInfo.DefaultServiceName)), 
                            SyncDbChangeInfo.ActionType.UseDefault,
                            // If the default (new) service is readonly - it's self already has a warning, so we don't need to show another
                            !DbChangeInfo.DefaultService.ReadOnly)
                    };

                    // A read-only previous service preselects the current one (index 1); otherwise
                    // the previous one (index 0) is preselected.
                    SelectedOptionIndex = DbChangeInfo.PreviousService.ReadOnly ? 1 : 0;
                }
            }
        }

        /// <returns>
        /// TRUE if change is made, FALSE otherwise
        /// </returns>
        public Boolean ApplyChange()
        {
            if (UseDefaultServiceOption && DefaultServiceOption != null)
            {
                return DbChangeInfo.SetAction(DefaultServiceOption.Action);
            }
            else
            {
                return AvailableServiceOptions != null && SelectedOptionIndex >= 0 && SelectedOptionIndex < AvailableServiceOptions.Count && 
                    DbChangeInfo.SetAction(AvailableServiceOptions[SelectedOptionIndex].Action);
            }
        }

        private static String GetServiceDisplayName(String serviceName)
        {
            // This datasync service will always be called default regardless of the service GUID,
            // so make sure it's always displayed properly.
            if (String.IsNullOrEmpty(serviceName) || String.Compare(serviceName, "default", true) == 0)
            {
                return Language.SyncDbDefaultService;
            }
            else
            {
                return serviceName;
            }
        }
    }
}
