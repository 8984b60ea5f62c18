/*
 * Contract-level provider for the Outlook translator. It holds the profile provider that leads to
 * the general provider and its Outlook profile list. ChangeOutlookProfileName uses
 * Utilities.OutlookTranslatorLocation to check that the name is a known profile and that the
 * contract has an Outlook side. It then builds a datasource provider through
 * OutlookDatasourcePreferenceGroup and stores the name through it.
 */
using System;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.DataSources;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators;
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    public class MSOLContractProvider : ContractProvider
    {
        #region Private Data Objects
        private MSOLProfileProvider _msolProfileProvider;
        #endregion

        #region Constructors
        public MSOLContractProvider(Int32 profileId, Int32 contractId)
            : base(profileId, contractId)
        {
            // Builds its own profile provider from the id, so ProfileProvider is never null after
            // this constructor.
            _msolProfileProvider = new MSOLProfileProvider(profileId);
        }

        /// <summary>Older provider shape: the contract provider below a given profile provider.</summary>
        public MSOLContractProvider(MSOLProfileProvider profileProvider, Int32 profileId, Int32 contractId)
            : base(profileProvider, profileId, contractId)
        {
            // Shares the caller's profile provider instance instead of creating a new one.
            _msolProfileProvider = profileProvider;
        }
        #endregion

        public MSOLProfileProvider ProfileProvider
        {
            get { return _msolProfileProvider; }
        }

        public Int32 ChangeOutlookProfileName(string OutlookProfileName)
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLContractProvider : Enter ChangeOutlookProfileName");
            Boolean isDefault;
            Contract contract = SyncAPI.ActiveProfile.GetContractById(ContractId);

            int location = Utilities.OutlookTranslatorLocation(ContractId, OutlookProfileName, out isDefault);
            // Code 56 means neither side of the contract is Outlook. This is treated as nothing to
            // change and reported as success.
            if (InternalError.OL_ERR_NotAnOutlookProfile == location) return 0;
            if (0 != location)
                return location;
            OutlookDatasourcePreferenceGroup MSOLDSPrefGrp = new OutlookDatasourcePreferenceGroup();
            // contract is non-null here, because the location check has already returned an error
            // for an unknown contract id.
            MSOLDSPrefGrp.Initialize(ProfileId, contract.ContractId, contract.OtherSyncAppId);
            MSOLDatasourceProvider providerMSOL = (MSOLDatasourceProvider)MSOLDSPrefGrp.GetDataProvider();
            // SetSelectedOutlookProfile does nothing when the name equals the one already
            // selected.
            providerMSOL.SetSelectedOutlookProfile(OutlookProfileName);
            return 0;
        }
    }
}
