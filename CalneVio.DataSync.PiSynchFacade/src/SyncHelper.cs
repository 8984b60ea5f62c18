using System.Collections.Generic;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.SyncActions;
using iAnywhere.SyncApi;
using Torrora.Common.Filesystem;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Utility class to access SyncApi.SyncObject class.
    /// </summary>
    public class SyncHelper
    {
        /// <summary>
        /// The sync object.
        /// </summary>
        protected SyncObject syncObject;

        /// <summary>
        /// Gets the sync object.
        /// </summary>
        public SyncObject SyncObject
        {
            get
            {
                return this.syncObject;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncHelper"/> class.
        /// </summary>
        /// <param name="syncObject">
        /// The sync object.
        /// </param>
        public SyncHelper(SyncObject syncObject)
        {
            this.syncObject = syncObject;
        }

        /// <summary>
        /// Adds the delete confirmations.
        /// </summary>
        /// <param name="contractId">
        /// The contract id.
        /// </param>
        /// <param name="appId">
        /// The app id.
        /// </param>
        /// <param name="list">
        /// The list.
        /// </param>
        public void AddDeleteConfirmations(int contractId, int appId, List<DeleteConfirmationEntry> list)
        {
            // With no delete-confirmation store or no target list there is nothing to collect, so
            // the call returns quietly and leaves the list as it was.
            if (this.syncObject.DeleteConfirmation == null || list == null)
            {
                return;
            }

            // Entries are read by position from zero to the count for this contract and app, and
            // each record id found this way is then used to look up its action.
            int count = this.syncObject.DeleteConfirmation.GetCount(contractId, appId);
            for (int i = 0; i < count; i++)
            {
                string recordId = this.syncObject.DeleteConfirmation.GetRecordId(contractId, appId, i);
                DeleteConfirmation.DeleteRecordAction action = this.syncObject.DeleteConfirmation.GetAction(contractId, appId, recordId);
                // Results are appended to the list the caller passed in, so repeated calls add to
                // it and nothing in it is cleared or deduplicated.
                list.Add(new DeleteConfirmationEntry(contractId, appId, recordId, action));
            }
        }

        /// <summary>
        /// Adds the error warnings.
        /// </summary>
        /// <param name="contractId">
        /// The contract id.
        /// </param>
        /// <param name="appId">
        /// The app id.
        /// </param>
        /// <param name="list">
        /// The list.
        /// </param>
        public void AddErrorWarnings(int contractId, int appId, List<ErrorWarning> list)
        {
            // Unlike AddDeleteConfirmations, a null list argument is not checked here, so a
            // matching entry would fail on the Add call.
            if (this.syncObject.ErrorWarningList == null)
            {
                return;
            }

            // The cast yields null when the engine's collection is not a List of ErrorWarning, and
            // then nothing is added.
            List<ErrorWarning> errWarnings = this.syncObject.ErrorWarningList.ErrorsAndWarningsList as List<ErrorWarning>;
            if (errWarnings != null)
            {
                foreach (ErrorWarning ew in errWarnings)
                {
                    // An entry is kept only when both the contract id and the app id match.
                    if (ew.ContractId == contractId && ew.AppId == appId)
                    {
                        list.Add(ew);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the contract conflicts.
        /// </summary>
        /// <param name="contract">
        /// The contract.
        /// </param>
        /// <returns>
        /// The <see cref="List{Conflict}"/>.
        /// </returns>
        public List<Conflict> GetContractConflicts(Contract contract)
        {
            // A new list is returned on every path, so callers get an empty list rather than null
            // when there are no conflicts.
            List<Conflict> conflicts = new List<Conflict>();

            int contractId = contract.ContractId;
            if (this.syncObject.ConflictList == null)
            {
                return conflicts;
            }

            // A collection of any other runtime type yields null here and the result stays empty.
            List<Conflict> conflictList = this.syncObject.ConflictList.Conflicts as List<Conflict>;
            if (conflictList != null)
            {
                foreach (Conflict conflict in conflictList)
                {
                    if (conflict.GetContractId() == contractId)
                    {
                        conflicts.Add(conflict);
                    }
                }
            }

            return conflicts;
        }

        /// <summary>
        /// Gets the delete confirmations.
        /// </summary>
        /// <param name="contract">
        /// The contract.
        /// </param>
        /// <returns>
        /// The <see cref="List{DeleteConfirmationEntry}"/>.
        /// </returns>
        public List<DeleteConfirmationEntry> GetDeleteConfirmations(Contract contract)
        {
            List<DeleteConfirmationEntry> list = new List<DeleteConfirmationEntry>();

            int contractId = contract.ContractId;
            int defaultTransId = contract.GetDefaultTransId();
            int otherTransId = contract.GetOtherTransId();

            // Confirmations for the default translator come first and those for the other one
            // follow. If both ids are the same, every entry appears twice.
            this.AddDeleteConfirmations(contractId, defaultTransId, list);
            this.AddDeleteConfirmations(contractId, otherTransId, list);

            return list;
        }

        /// <summary>
        /// Gets the contract errors and warnings.
        /// </summary>
        /// <param name="contract">
        /// The contract.
        /// </param>
        /// <returns>
        /// The <see cref="List{ErrorWarning}"/>.
        /// </returns>
        public List<ErrorWarning> GetContractErrorsAndWarnings(Contract contract)
        {
            // Unlike AddErrorWarnings, this filters on the contract id alone, so entries for every
            // app in the contract are returned.
            List<ErrorWarning> list = new List<ErrorWarning>();

            int contractId = contract.ContractId;
            if (this.syncObject.ErrorWarningList == null)
            {
                return list;
            }

            List<ErrorWarning> errWarnings = this.syncObject.ErrorWarningList.ErrorsAndWarningsList as List<ErrorWarning>;
            if (errWarnings != null)
            {
                foreach (ErrorWarning ew in errWarnings)
                {
                    if (ew.ContractId == contractId)
                    {
                        list.Add(ew);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the contract from index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="Contract"/>.
        /// </returns>
        public static Contract GetContractFromIndex(int index)
        {
            // Out-of-range indexes, including negatives, give null instead of an exception.
            if (index >= 0 && index < SyncAPI.ActiveProfile.ContractCount)
            {
                return SyncAPI.ActiveProfile.GetContract(index);
            }

            return null;
        }
    }
}
