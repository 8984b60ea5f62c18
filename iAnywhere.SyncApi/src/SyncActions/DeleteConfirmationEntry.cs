using System;

namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// This class contains the delete confirmation information
    /// including what action to take, contract Id, and applicaiton Id.
    /// </summary>
    public class DeleteConfirmationEntry
    {
        /// <summary>
        /// Fields are assigned only in the constructor and exposed read-only, so an entry is a
        /// fixed snapshot and does not follow later SetAction calls.
        /// </summary>
        private DeleteConfirmation.DeleteRecordAction action;
        private int appId;
        private int contractId;
        /// <summary>
        /// May be null or empty; the constructor stores whatever it is given, including the empty
        /// string GetRecordId returns on failure.
        /// </summary>
        private string recordId;

        /// <summary>
        /// This property is the action to take if a confirmation handler 
        /// is called to confirm deletion of records on the client.
        /// </summary>
        public DeleteConfirmation.DeleteRecordAction Action
        {
            get
            {
                return this.action;
            }
        }

        /// <summary>
        /// This property is the application Id.
        /// </summary>
        public int AppId
        {
            get
            {
                return this.appId;
            }
        }

        /// <summary>
        /// This property is the contract Id.
        /// </summary>
        public int ContractId
        {
            get
            {
                return this.contractId;
            }
        }

        /// <summary>
        /// This property is the record Id.
        /// </summary>
        public string RecordId
        {
            get
            {
                return this.recordId;
            }
        }

        /// <summary>
        /// This is the constructor.
        /// </summary>
        /// <param name="contractId">
        /// The contract Id.
        /// </param>
        /// <param name="appId">
        /// The application Id.
        /// </param>
        /// <param name="recordId">
        /// The record Id.
        /// </param>
        /// <param name="action">
        /// The delete confirmation action.
        /// </param>
        public DeleteConfirmationEntry(int contractId, int appId,
            string recordId, DeleteConfirmation.DeleteRecordAction action)
        {
            // Note the argument order: contract first, then application, matching the
            // DeleteConfirmation methods.
            this.contractId = contractId;
            this.appId = appId;
            this.recordId = recordId;
            this.action = action;
        }
    }
}
