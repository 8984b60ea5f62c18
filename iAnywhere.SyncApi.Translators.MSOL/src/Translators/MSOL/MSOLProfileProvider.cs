/*
 * Sets or changes the Outlook profile name on each contract of the active profile. Both methods
 * walk the contracts by index and ask Utilities.OutlookTranslatorLocation about each one: they
 * skip contracts that report OL_ERR_NotAnOutlookProfile and stop at any other nonzero result.
 * SetOutlookProfileName writes the name only where no selection exists yet and saves the contract
 * directly. ChangeOutlookProfileName goes through each contract's datasource provider instead,
 * which also forces a full sync. The held general provider is what datasource providers use to
 * list Outlook profiles.
 */
using System;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    public class MSOLProfileProvider : ProfileProvider
    {
        #region Private Data Objects
        private MSOLGeneralProvider _msolGeneralProvider;
        private PreferencesManager preferenceManager;
        #endregion

        #region Constructors
        public MSOLProfileProvider(Int32 profileId)
            : base(profileId)
        {
            // With no general provider passed in, this profile provider builds and owns its own.
            _msolGeneralProvider = new MSOLGeneralProvider();
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }

        /// <summary>Older provider shape: the profile provider below a given general provider.</summary>
        public MSOLProfileProvider(MSOLGeneralProvider generalProvider, Int32 profileId)
            : base(generalProvider, profileId)
        {
            // Shares the caller's general provider, so profile lists come from the same instance
            // the caller holds.
            _msolGeneralProvider = generalProvider;
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }
        #endregion

        #region Properties
        /// <summary>
        /// MSOLDatasourceProvider reads Outlook profiles and the default profile through
        /// ContractProvider.ProfileProvider.GeneralProvider.
        /// </summary>
        public MSOLGeneralProvider GeneralProvider
        {
            get { return _msolGeneralProvider; }
        }
        #endregion

        /// <summary>
        /// Sets the first profile name on every Outlook contract in the active profile, skipping
        /// contracts without an Outlook translator. It stops at the first error, so contracts
        /// already handled stay saved.
        /// </summary>
        public Int32 SetOutlookProfileName(string outlookProfileName)
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLProfileProvider : Enter SetOutlookProfileName");

            Boolean isDefault;
            // ContractCount is read again on each pass, and contracts are fetched by position
            // rather than by id.
            for (int x = 0; x < SyncAPI.ActiveProfile.ContractCount; x++)
            {
                Contract contract = SyncAPI.ActiveProfile.GetContract(x);
                int location = Utilities.OutlookTranslatorLocation(contract.ContractId, outlookProfileName, out isDefault);
                // Any other nonzero location is returned as is, which ends the loop.
                if (InternalError.OL_ERR_NotAnOutlookProfile == location) continue;
                if (0 != location)
                    return location;

                // On the default side, an existing selection on either side blocks the call with
                // 26055; on the other side, an existing selection on that side does.
                if (isDefault)
                {
                    if (!String.IsNullOrEmpty(contract.DefaultSubSelection))
                        return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CannotChangeOutlookProfileName, 
                            "An Outlook profile name is already specified use ChangeOutlookProfileName instead");
                    if (!String.IsNullOrEmpty(contract.OtherSubSelection))
                        return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CannotChangeOutlookProfileName,
                            "An Outlook profile name is already specified use ChangeOutlookProfileName instead.");
                }
                else if (!String.IsNullOrEmpty(contract.OtherSubSelection))
                    return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CannotChangeOutlookProfileName,
                        "An Outlook profile name is already specified use ChangeOutlookProfileName instead.");

                // isDefault comes from the out parameter of OutlookTranslatorLocation and picks
                // which side of the contract gets the name.
                if (isDefault)
                    contract.DefaultSubSelection = outlookProfileName;
                else
                    contract.OtherSubSelection = outlookProfileName;
                
                // Each contract is saved on its own, without forcing a full sync, unlike the
                // change path.
                contract.Save();
            }

            // Zero also results when the profile has no contracts or none of them use the Outlook
            // translator.
            return 0;
        }

        /// <summary>
        /// Changes the profile on every Outlook contract; each change forces a full sync for that
        /// contract.
        /// </summary>
        public Int32 ChangeOutlookProfileName(string outlookProfileName)
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLProfileProvider : Enter ChangeOutlookProfileName");

            Boolean isDefault;
            for (int x = 0; x < SyncAPI.ActiveProfile.ContractCount; x++)
            {
                Contract contract = SyncAPI.ActiveProfile.GetContract(x);

                // The preference group is built before the location check, so one is created even
                // for contracts that are then skipped.
                OutlookDatasourcePreferenceGroup MSOLDSPrefGrp = new OutlookDatasourcePreferenceGroup();
                // The contract's OtherSyncAppId is passed as the app id for the datasource
                // provider.
                MSOLDSPrefGrp.Initialize(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                MSOLDatasourceProvider providerMSOL = (MSOLDatasourceProvider)MSOLDSPrefGrp.GetDataProvider();

                int location = Utilities.OutlookTranslatorLocation(contract.ContractId, outlookProfileName, out isDefault);
                if (InternalError.OL_ERR_NotAnOutlookProfile == location) continue;
                // Contracts handled on earlier passes keep their new profile and saved state.
                if (0 != location)
                    return location;

                // Does nothing when the name matches the current selection; otherwise it sets the
                // side, forces a full sync, saves and resets Outlook access.
                providerMSOL.SetSelectedOutlookProfile(outlookProfileName);
            }

            return 0;
        }
    }
}
