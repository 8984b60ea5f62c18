/*
 * Helper checks for the Outlook translator. VerifyProfileName asks a fresh MSOLGeneralProvider for
 * the configured Outlook profiles and looks for an exact match. OutlookTranslatorLocation checks
 * the profile name first and then loads the contract from the active profile. It then resolves the
 * translators for the contract's default and other sides and reports which side has the Outlook
 * translator type 302. MSOLContractProvider.ChangeOutlookProfileName calls it before storing a
 * profile name.
 */
using System;
using iAnywhere.SyncApi.Translators;

namespace iAnywhere.SyncApi.Translators.MSOL.Internal
{
    class Utilities
    {
        /// <summary>
        /// Queries the profile list again on every call, with no caching. An empty list or a null
        /// name gives false, because a non-null string compared with null is never equal.
        /// </summary>
        internal static Boolean VerifyProfileName(string outlookProfileName)
        {
            MSOLGeneralProvider msolGP = new MSOLGeneralProvider();
            foreach (String provider in msolGP.GetOutlookProfiles())
            {
               // CompareTo is culture-sensitive and case-sensitive, so "Outlook" and "outlook"
               // count as different profiles.
               if (provider.CompareTo(outlookProfileName) == 0) return true;
            }
            return false;
        }
        /// <summary>
        /// Returns 0 with isDefault true when the Outlook translator is the contract's default
        /// side, or 0 with isDefault false when it is the other side. Returns 26052 for an unknown
        /// profile, the contract-not-found error for an unknown contract id, or 56 when neither
        /// side is Outlook.
        /// </summary>
        internal static int OutlookTranslatorLocation(int contractId, string outlookProfileName, out Boolean isDefault)
        {
            // The out parameter is assigned before any return, so it is set on every path. Only
            // the branch where Outlook is the default side sets it to true.
            isDefault = false;
            // The requested name is logged before verification, so a failed lookup still leaves
            // that name in the log.
            if (null == outlookProfileName)
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : outlookProfileName == null");
            else
                SyncObject.Instance.SyncLog.Log(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : outlookProfileName == {0}", outlookProfileName);
            // The profile is checked before the contract, so an unknown profile is reported even
            // when the contract id is also bad.
            if (!VerifyProfileName(outlookProfileName))
            {
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_OutlookProfileNameNotFound, "The Outlook Profile was not found");
            }
            Contracts.Contract contract = SyncAPI.ActiveProfile.GetContractById(contractId);
            if (null == contract)
            {
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : contract == null");
                return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.BadArgumentContractNotFound, "Specified contract does not exist");
            }
            else
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : contract != null");
            // A null contract has already returned an error code above.
            int defaultId = contract.GetDefaultTransId();
            // Both ids are read first. Each one is then resolved to a Translator through
            // SyncObject and logged as found or not found.
            int otherId = contract.GetOtherTransId();
            Translator defaultTranslator = SyncObject.Instance.GetTranslator(defaultId);
            if (null == defaultTranslator)
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : defaultTranslator == null");
            else 
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : defaultTranslator != null");
            Translator otherTranslator = SyncObject.Instance.GetTranslator(otherId);
            if (null == otherTranslator)
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : otherTranslator == null");
            else
                SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_ERROR,
                                     "iAnywhere.SyncApi.Translators.MSOL.Internal.Utilities.OutlookTranslatorLocation : otherTranslator != null");

            // The default side is tested first, so if both sides carried type 302, isDefault would
            // be true.
            if (MSOLGeneralProvider.TranslatorType == defaultTranslator.GetTranType())
            {
                isDefault = true;
            }
            else if (MSOLGeneralProvider.TranslatorType != otherTranslator.GetTranType())
            {
                // This code is returned directly, not through SetAPIErrorWithDescription, so no
                // API error is recorded for this case.
                return InternalError.OL_ERR_NotAnOutlookProfile;
            }
            // Both success cases return 0 and differ only in isDefault.
            return 0;
        }
    }
}
