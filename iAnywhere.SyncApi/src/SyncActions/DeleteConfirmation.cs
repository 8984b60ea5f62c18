using System;
using System.Linq;

namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// This class provides for reading and setting the actions
    /// to take on client records that are pending delete confirmation.
    /// </summary>
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IDeleteConfirmation))]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DeleteConfirmation : IDeleteConfirmation
    {
        /// <summary>
        /// COM engine object that every member forwards to; it is never null-checked here, so a
        /// null passed to the constructor surfaces only as the default results below.
        /// </summary>
        private NorriRix.IRDeleteConfirmation engineDeleteConfirmation;    

        /// <summary>
        /// Internal so only this assembly can wrap an engine object; COM callers receive instances
        /// and cannot build one.
        /// </summary>
        internal DeleteConfirmation(  NorriRix.IRDeleteConfirmation engineDeleteConfirmation)
        {
            this.engineDeleteConfirmation = engineDeleteConfirmation;
        }

        /// <summary>
        /// Provides for a number of records pending confirmation to be deleted
        /// from the user Contract UI.
        /// </summary>
        /// <param name="contractId">
        /// Specifies the Contract Id to obtain the delete record confirmation count for.
        /// </param>
        /// <param name="appId">
        /// Specifies the user application Id to obtain the delete record confirmation count for.
        /// </param>
        /// <returns>
        /// Returns the number of delete record confirmations pending for the
        /// specified Contract.
        /// </returns>
        public int GetCount(int contractId, int appId)
        {
            // Any engine failure is swallowed, so callers cannot tell an error from an empty list.
            try
            {
                return engineDeleteConfirmation.GetCount(contractId, appId);
            }
            catch (System.Exception exIgnored)
            {
            }
            // Reached only when the engine call throws; zero then reads the same as no pending
            // records.
            return 0;
        }

        /// <summary>
        /// This method provides for the record Id that is pending confirmation.
        /// </summary>
        /// <param name="contractId">
        /// Specifies the contract Id to get the record Id for.
        /// </param>
        /// <param name="appId">
        /// Specifies the user application Id to get the record Id for.
        /// </param>
        /// <param name="index">
        /// Specifies the delete confirmation entry index that index into
        /// the list of records pending confirmation.
        /// </param>
        /// <returns>
        /// Returns the record Id requiring a user action.
        /// </returns>
        public string GetRecordId(int contractId, int appId, int index)
        {
            // Empty string is the failure value, returned when the engine throws, for example on
            // an index outside the pending count.
            string recordId = "";
            try
            {
                recordId = engineDeleteConfirmation.GetRecordId(contractId, appId, index);
            }
            catch (System.Exception exIgnored)
            {
            }
            return recordId; 
        }

        /// <summary>
        /// Defines the action to take on an individual record.
        /// </summary>
        public enum DeleteRecordAction
        {
            /// <summary>
            /// Specifies the default action is undefined.
            /// </summary>
            Undefined = 0,

            /// <summary>
            /// Specifies the client record is to be deleted.
            /// </summary>
            DeleteRecord = 1,

            /// <summary>
            /// Specifies the client record is to be retained.
            /// </summary>
            RetainRecord = 2
        }

        /// <summary>
        /// This method provides for the action to take on a record.
        /// </summary>
        /// <param name="contractId">
        /// Specifies the contract Id to obtain the action for.
        /// </param>
        /// <param name="appId">
        /// Specifies the user application Id to obtain the action for.
        /// </param>
        /// <param name="fieldId">
        /// Specifies the record Id to get an action for.
        /// </param>
        /// <returns>
        /// Returns the action.
        /// </returns>
        public DeleteRecordAction GetAction(int contractId, int appId, string fieldId) 
        {
            // Undefined (0) is returned whenever the engine call fails.
            DeleteRecordAction action = DeleteRecordAction.Undefined;
            try
            {
                int intAction = engineDeleteConfirmation.GetAction(contractId, appId, fieldId);
                // The cast does not validate the value, so an engine code other than 0, 1 or 2
                // comes back as an unnamed enum value rather than Undefined.
                action = (DeleteRecordAction)intAction;
            }
            catch (System.Exception exIgnored)
            {
            }
            return action;
        }

        /// <summary>
        /// This method provides for setting the delete record action.
        /// </summary>
        /// <param name="contractId">
        /// Specifies the contract Id to set an action for.
        /// </param>
        /// <param name="appId">
        /// Specifies the user application Id to set an action for.
        /// </param>
        /// <param name="fieldId">
        /// Specifies the record Id to set the action for.
        /// </param>
        /// <param name="action">
        /// Specifies the action to take on the record.
        /// </param>
        /// <returns>
        /// Returns true if successful.
        /// </returns>
        public bool SetAction(int contractId, int appId, string fieldId,
            DeleteRecordAction action)
        {
            // True is set only after the engine call returns without throwing; it does not confirm
            // the engine applied the action.
            bool result = false;
            try
            {
                // The engine takes the enum's numeric value, e.g. RetainRecord becomes 2, so the
                // enum numbers must stay in step with the engine's codes.
                int intAction = Convert.ToInt32(action);
                engineDeleteConfirmation.SetAction(contractId, appId, fieldId, intAction);
                result = true;
            }
            catch (Exception exIgnored)
            {
            }
            return result;            
        }

        /// <summary>
        /// This method allows for all the delete record actions
        /// to be set to the same action.
        /// </summary>
        /// <param name="action">
        /// Specifies the delete record action to apply to all
        /// records requiring a delete record confirmation action.
        /// </param>
        /// <returns>
        /// Returns true if successful.
        /// </returns>
        public bool SetAllActions(int contractId, int appId,
            DeleteRecordAction action)
        {
            // Failure of the bulk call leaves this false; which records were changed before a
            // failure is not visible here.
            bool result = false;
            try
            {
                // Same numeric mapping as SetAction: DeleteRecord goes to the engine as 1.
                int intAction = Convert.ToInt32(action);
                engineDeleteConfirmation.SetAllActions(contractId, appId, intAction);
                result = true;
            }
            catch (Exception exIgnored)
            {
            }
            return result;
        }

        /// <summary>
        /// This method provides for clearing out all the actions
        /// that were preset with SetAllActions or individually.
        /// </summary>
        /// <param name="contractId">
        /// Specifies the contract Id to clear.
        /// </param>
        /// <param name="appId">
        /// Specifies the user application Id to obtain the action for.
        /// </param>
        /// <returns>
        /// Returns true if successful.
        /// </returns>
        public bool ClearActions(int contractId, int appId)
        {
            // False means the engine threw; actions set earlier may then still be in place.
            bool result = false;
            try
            {
                engineDeleteConfirmation.ClearActions(contractId, appId);
                result = true;
            }
            catch (Exception exIgnored)
            {
            }
            return result; 
        }
    }
}
