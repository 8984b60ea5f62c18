using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using NorriRix;


namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// Conflict class defines conflict attributes that can be used by the
    /// client (i.e. SyncMobi) to help resolution conflicts.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IConflict))]
    public class Conflict : IConflict
    {
        #region Private Members

        // Resolution actions
        private const int CONFLICT_ACTION_ADD_TO_DEST = 0x8;
        /// <summary>
        /// Each action is one bit from 0x1 to 0x100; the engine reports the allowed actions as an
        /// OR of these bits.
        /// </summary>
        private const int CONFLICT_ACTION_ADD_TO_SOURCE = 0x4;
        private const int CONFLICT_ACTION_COPY_BOTH = 0x2;
        private const int CONFLICT_ACTION_IGNORE = 0x1;
        /// <summary>
        /// Merge is the highest bit, and the option loops stop at this value, so adding a higher
        /// action needs the loop bound changed.
        /// </summary>
        private const int CONFLICT_ACTION_MERGE_RECORDS = 0x100;
        private const int CONFLICT_ACTION_OVERWRITE_DEST = 0x80;
        private const int CONFLICT_ACTION_OVERWRITE_SOURCE = 0x40;
        private const int CONFLICT_ACTION_REMOVE_FROM_DEST = 0x20;
        private const int CONFLICT_ACTION_REMOVE_FROM_SOURCE = 0x10;

        private readonly int appId1, appId2;
        private readonly string app1DisplayName, app2DisplayName;
        /// <summary>
        /// Cursor positions for the GetFirst/GetNext option iteration, one per translator.
        /// </summary>
        private int conflictResolutionIndexApp1, conflictResolutionIndexApp2;
        private int index;
        private List<eConflictResolutionOptions> resolutionOptionsApp1;
        private List<eConflictResolutionOptions> resolutionOptionsApp2;
        IRConflictInformation engineConflictInformation;

        #endregion

        /// <summary>
        /// Enumerator for allowable conflict resolution options
        /// </summary>
        public enum eConflictResolutionOptions
        {
            /// <summary>
            /// Enum values equal the engine bits so casts to and from the engine's int are direct.
            /// Zero is returned when no action is available or a call fails.
            /// </summary>
            ActionInvalid       = 0,
            ActionIgnore        = CONFLICT_ACTION_IGNORE,
            ActionCopyBoth      = CONFLICT_ACTION_COPY_BOTH,
            /// <summary>
            /// The source bits are named for the device and the destination bits for the PIM.
            /// </summary>
            AddToDevice         = CONFLICT_ACTION_ADD_TO_SOURCE,
            AddToPIM            = CONFLICT_ACTION_ADD_TO_DEST,
            RemoveFromDevice    = CONFLICT_ACTION_REMOVE_FROM_SOURCE,
            RemoveFromPim       = CONFLICT_ACTION_REMOVE_FROM_DEST,
            OverWriteDevice     = CONFLICT_ACTION_OVERWRITE_SOURCE,
            OverWritePim        = CONFLICT_ACTION_OVERWRITE_DEST,
            MergeRecords        = CONFLICT_ACTION_MERGE_RECORDS,
            // Names the organizer facade uses: application 1 is the device, application 2 the PIM;
            // a duplicate pair is removed by merging the two records.
            E_CONFLICT_RES_NOSYNC = ActionIgnore, E_CONFLICT_RES_COPY = ActionCopyBoth,
            E_CONFLICT_RES_ADD_APP1 = AddToDevice, E_CONFLICT_RES_ADD_APP2 = AddToPIM,
            E_CONFLICT_RES_DEL_APP1 = RemoveFromDevice, E_CONFLICT_RES_DEL_APP2 = RemoveFromPim,
            E_CONFLICT_RES_OVERWRITE_APP1 = OverWriteDevice, E_CONFLICT_RES_OVERWRITE_APP2 = OverWritePim,
            DuplicateRemove = MergeRecords
        }


        /// <summary>
        /// Gets the text string of the specified eConflictResolutionOptions
        /// </summary>
        /// <param name="option">Conflict resolution option enumerator</param>
        /// <returns>Text string of the eConflictResolutionOptions type</returns>
        public static string eConflictResolutionOptionsToString(eConflictResolutionOptions option)
        {
            switch (option)
            {
                case eConflictResolutionOptions.ActionCopyBoth:
                    return SyncApiStrings.ConflictResolutionOptionsActionCopyBoth;
                case eConflictResolutionOptions.ActionIgnore:
                    return SyncApiStrings.ConflictResolutionOptionsActionIgnore;
                case eConflictResolutionOptions.AddToDevice:
                    return SyncApiStrings.ConflictResolutionOptionsAddToDevice;
                case eConflictResolutionOptions.AddToPIM:
                    return SyncApiStrings.ConflictResolutionOptionsAddToPIM;
                case eConflictResolutionOptions.OverWriteDevice:
                    return SyncApiStrings.ConflictResolutionOptionsOverWriteDevice;
                case eConflictResolutionOptions.OverWritePim:
                    return SyncApiStrings.ConflictResolutionOptionsOverWritePim;
                case eConflictResolutionOptions.RemoveFromDevice:
                    return SyncApiStrings.ConflictResolutionOptionsRemoveFromDevice;
                case eConflictResolutionOptions.RemoveFromPim:
                    return SyncApiStrings.ConflictResolutionOptionsRemoveFromPim;
                case eConflictResolutionOptions.MergeRecords:
                    return SyncApiStrings.ConflictResolutionOptionsActionMerge;
                default:
                    // Unlisted values, including ActionInvalid, map to the generic error text.
                    return SyncApiStrings.GenericError;
            }
        }


        /// <summary>
        /// The index picks this conflict among the engine's conflicts and is passed on every record
        /// id lookup.
        /// </summary>
        internal Conflict(IRConflictInformation engineConflictInformation,
            int index, int applicationId1, int applicationId2, 
            string application1DisplayName, string application2DisplayName )
        {
            this.engineConflictInformation = engineConflictInformation;
            this.appId1 = applicationId1;
            this.appId2 = applicationId2;
            this.app1DisplayName = application1DisplayName;
            this.app2DisplayName = application2DisplayName;
            // index of the conflict
            this.index = index;
        }


        /// <summary>
        /// Gets the display name of the both translators separated by an &
        /// </summary>
        /// <returns>Returns the display name of the both translators separated by an &</returns>
        public override string ToString()
        {
            return this.app1DisplayName + SyncApiStrings.Ampersand + this.app2DisplayName;
        }


        /// <summary>
        /// Gets the ContractId of the current contract.
        /// </summary>
        /// <returns>Returns the ContractId of the current contract.</returns>
        public int GetContractId()
        {
            try
            {
                return engineConflictInformation.ContractId;
            }
            catch (Exception)
            {
            }
            // Zero is returned when the engine call throws.
            return 0;
        }


        /// <summary>
        /// Gets the AppId of the first translator
        /// </summary>
        /// <returns>Returns the AppId of the first translator</returns>
        public int GetApplication1Id()
        {
            return appId1;
        }


        /// <summary>
        /// Gets the AppId of the second translator
        /// </summary>
        /// <returns>Returns the AppId of the second translator</returns>
        public int GetApplication2Id()
        {
            return appId2;
        }


        /// <summary>
        /// Gets the ApplicationName of the first translator
        /// </summary>
        /// <returns>Returns the ApplicationName of the first translator</returns>
        public string GetApplication1DisplayName()
        {
            return app1DisplayName;
        }


        /// <summary>
        /// Gets the ApplicationName of the second translator
        /// </summary>
        /// <returns>Returns the ApplicationName of the second translator</returns>
        public string GetApplication2DisplayName()
        {
            return app2DisplayName;
        }


        /// <summary>
        /// Gets the Id of the record for this conflict from the first translator
        /// </summary>
        /// <returns>Returns the Id of the record for this conflict from the first translator</returns>
        public string GetApplication1RecordId()
        {
            string recordId = "";
            try
            {
                // An empty id is returned when the engine call throws.
                recordId = engineConflictInformation.get_RecordId(appId1, index);
            }
            catch (Exception)
            {
            }
            return recordId;
        }


        /// <summary>
        /// Gets the Id of the record for this conflict from the second translator
        /// </summary>
        /// <returns>Returns the Id of the record for this conflict from the second translator</returns>
        public string GetApplication2RecordId()
        {
            string recordId = "";
            try
            {
                recordId = engineConflictInformation.get_RecordId(appId2, index);
            }
            catch (Exception)
            {
            }
            return recordId;
        }


        /// <summary>
        /// Gets the SyncObject.eRecordStatus of the record for 
        /// this conflict from the first translator
        /// </summary>
        /// <returns>Returns the SyncObject.eRecordStatus of the record for 
        /// this conflict from the first translator</returns>
        public SyncObject.eRecordStatus GetApplication1RecordStatus()
        {
            // Defaults to unchanged when the lookup fails, so callers cannot tell a failure from
            // an unchanged record.
            SyncObject.eRecordStatus status = SyncObject.eRecordStatus.UnchangedRec;

            try
            {
                string recordId = GetApplication1RecordId();
                status = (SyncObject.eRecordStatus)
                    engineConflictInformation.get_RecordStatus(appId1, recordId);
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Gets the SyncObject.eRecordStatus of the record for 
        /// this conflict from the second translator
        /// </summary>
        /// <returns>Returns the SyncObject.eRecordStatus of the record for 
        /// this conflict from the second translator</returns>
        public SyncObject.eRecordStatus GetApplication2RecordStatus()
        {
            SyncObject.eRecordStatus status = SyncObject.eRecordStatus.UnchangedRec;

            try
            {
                string recordId = GetApplication2RecordId();
                status = (SyncObject.eRecordStatus)
                    engineConflictInformation.get_RecordStatus(appId2, recordId);
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Gets the conflicting record from the first translator formatted as PIMXL.
        /// </summary>
        /// <returns>Returns the conflicting record from the first translator formatted as PIMXL.</returns>
        public string GetApplication1Record()
        {
            string record = "";

            try
            {
                // An empty field list is passed, which the engine receives as given.
                string fieldsString = "";

                // Makes three further engine calls for the contract, record id and status before
                // fetching the record, and each falls back to its default on failure.
                engineConflictInformation.GetRecordAsString(appId1, GetContractId(), GetApplication1RecordId(),
                    (int)GetApplication1RecordStatus(), fieldsString, ref record);
            }
            catch (Exception)
            {
            }
            return record;
        }


        /// <summary>
        /// Gets the conflicting record from the second translator formatted as PIMXL.
        /// </summary>
        /// <returns>Returns the conflicting record from the second translator formatted as PIMXL.</returns>
        public string GetApplication2Record()
        {
            string record = "";

            try
            {
                string fieldsString = "";

                engineConflictInformation.GetRecordAsString(appId2, GetContractId(), GetApplication2RecordId(),
                    (int)GetApplication2RecordStatus(), fieldsString, ref record);
            }
            catch (Exception)
            {
            }

            return record;
        }


        /// <summary>
        /// Sets both translators' selected record for the given conflict as the
        /// current record in the real translator for that record.
        /// Allows for updating of a conflict UI with fresh data from the translator.
        /// </summary>
        /// <returns>Returns true if the call was successful.</returns>
        public bool GotoApplication1Record()
        {
            bool status = false;
            try
            {
                // The engine returns a nonzero int for success.
                status = (0 != engineConflictInformation.GoToConflictDbRecord(appId1,
                    GetApplication1RecordId()));
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Sets both translators' selected record for the given conflict as the
        /// current record in the real translator for that record.
        /// Allows for updating of a conflict UI with fresh data from the translator.
        /// </summary>
        /// <returns>Returns true if the call was successful.</returns>
        public bool GotoApplication2Record()
        {
            bool status = false;

            try
            {
                status = (0 != engineConflictInformation.GoToConflictDbRecord(appId2,
                    GetApplication2RecordId()));
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Gets the information and value for a field within the conflict
        /// The information includes these things:
        ///      - FieldName - the friendly PIM name of the field
        ///      - FieldId  - the translator specific string identifying the field
        ///      - LinkedFieldId  - identifier for an optional link to another specific field
        ///      - FieldValue - the value for the field
        /// </summary>
        /// <param name="fieldName">Return parameter of the friendly PIM name of the conflicting field</param>
        /// <param name="fieldId">Return parameter of the translator specific identifier for the conflicting field</param>
        /// <param name="linkedFieldId">Return parameter of the identifier for another field that is linked to this conflicting field</param>
        /// <param name="fieldValue">Return parameter of the value of the conflicting field</param>
        /// <returns>Returns true if data is returned</returns>
        public bool GetFirstFieldInformationAndValueAsString(
            ref string fieldName, ref string fieldId,
            ref string linkedFieldId, ref string fieldValue)
        {
            bool status = false;
           // Engine outputs go to locals and are copied out only on success, so on failure the
           // caller's values stay as they were.
           string eFieldName = null, eFieldId = null, eLinkedFieldId = null, eFieldValue = null;

            try
            {
                status = (0 != engineConflictInformation.GetFirstFieldInfoAndValueAsString(
                    ref eFieldName, ref eFieldId, ref eLinkedFieldId,
                    ref eFieldValue));

                if (status)
                {
                    fieldName = eFieldName;
                    fieldId = eFieldId;
                    linkedFieldId = eLinkedFieldId;
                    fieldValue = eFieldValue;
                }
            }
            catch (Exception)
            {
            }
            return status;
        }


        /// <summary>
        /// Gets the information and value for a field within the conflict
        /// The information includes these things:
        ///      - FieldName - the friendly PIM name of the field
        ///      - FieldId  - the translator specific string identifying the field
        ///      - LinkedFieldId  - identifier for an optional link to another specific field
        ///      - FieldValue - the value for the field
        /// </summary>
        /// <param name="fieldName">Return parameter of the friendly PIM name of the conflicting field</param>
        /// <param name="fieldId">Return parameter of the translator specific identifier for the conflicting field</param>
        /// <param name="linkedFieldId">Return parameter of the identifier for another field that is linked to this conflicting field</param>
        /// <param name="fieldValue">Return parameter of the value of the conflicting field</param>
        /// <returns>Returns true if data is returned</returns>
        public bool GetNextFieldInformationAndValueAsString(
            ref string fieldName, ref string fieldId,
            ref string linkedFieldId, ref string fieldValue)
        {
            bool status = false;
            // Engine outputs go to locals and are copied out only on success, so on failure the
            // caller's values stay as they were.
            string eFieldName = null, eFieldId = null, eLinkedFieldId = null, eFieldValue = null;

			try
			{
                status = (0 != engineConflictInformation.GetNextFieldInfoAndValueAsString(
                    ref eFieldName, ref eFieldId, ref eLinkedFieldId,
                    ref eFieldValue));

                if (status)
                {
                    fieldName = eFieldName;
                    fieldId = eFieldId;
                    linkedFieldId = eLinkedFieldId;
                    fieldValue = eFieldValue;
                }
			}
			catch (Exception)
			{
			}
            return status;
        }


        /// <summary>
        /// Returns the currently set resolution action for the conflict for the first translator
        /// </summary>
        /// <returns>Returns the currently set resolution action for the conflict for the first translator</returns>
        public eConflictResolutionOptions GetResolutionActionForApp1()
        {
            eConflictResolutionOptions validOption = eConflictResolutionOptions.ActionInvalid;
			try 
			{
                // The engine's int is cast straight to the enum, so a value outside the enum still
                // comes back unchanged.
                validOption = (eConflictResolutionOptions)
                    engineConflictInformation.get_Action(appId1,
                    GetApplication1RecordId());
			}
			catch (Exception)
			{   
			}
            return validOption;
        }


        /// <summary>
        /// Returns the currently set resolution action for the conflict for the second translator
        /// </summary>
        /// <returns>Returns the currently set resolution action for the conflict for the second translator</returns>
        public eConflictResolutionOptions GetResolutionActionForApp2()
        {
            eConflictResolutionOptions validOption = eConflictResolutionOptions.ActionInvalid;
			
			try 
			{
                validOption = (eConflictResolutionOptions)
                    engineConflictInformation.get_Action(appId2,
                    GetApplication2RecordId());
			}
			catch (Exception)
			{   
			}
            return validOption;
        }


        /// <summary>
        /// Sets the resolution action for the given conflict for the first translator
        /// </summary>
        /// <param name="resolutionOptions">enum value of the Resolution options to set</param>
        /// <returns>Returns true if the option was settable for this conflict</returns>
        public bool SetResolutionActionForApp1(
            eConflictResolutionOptions resolutionOptions)
        {
            bool status = false;

            try
            {
                // The option is passed as its bit value; success only means the call did not
                // throw.
                engineConflictInformation.set_Action(appId1,
                    GetApplication1RecordId(), (int)resolutionOptions);
                status = true;
            }
            catch (Exception)
            {
            }
            return status;
        }


        /// <summary>
        /// Sets the resolution action for the given conflict for the second translator
        /// </summary>
        /// <param name="resolutionOptions">enum value of the Resolution options to set</param>
        /// <returns>Returns true if the option was settable for this conflict</returns>
        public bool SetResolutionActionForApp2(
            eConflictResolutionOptions resolutionOptions)
        {
            bool status = false;

            try
            {
                // The option is passed as its bit value; success only means the call did not
                // throw.
                engineConflictInformation.set_Action(appId2,
                    GetApplication2RecordId(), (int)resolutionOptions);
                status = true;
            }
			catch (Exception)
			{
			}
            return status;
        }


        /// <summary>
        /// Gets the possible resolution options for the given conflict for the first translator
        /// </summary>
        /// <returns>Returns the possible resolution options for the given conflict for the first translator</returns>
        public Object GetResolutionOptionsForApp1()
        {
            // The same list instance is reused and cleared, so a list returned earlier is emptied
            // and refilled by each call.
            if (resolutionOptionsApp1 == null)
            {
                resolutionOptionsApp1 = new List<eConflictResolutionOptions>();
            }
            else
            {
                resolutionOptionsApp1.Clear();
            }

            int possibleActions = 0;
            try
            {
                possibleActions = engineConflictInformation.get_PossibleActions(
                    appId1, GetApplication1RecordId());
            }
            catch (Exception)
            {
                // On failure the cleared empty list is returned.
                return resolutionOptionsApp1;
            }

            int tempAction;
            // Tests each single bit from 0x1 to 0x100. For example, 0x41 yields Ignore then
            // OverWriteDevice, in ascending bit order.
            for (tempAction = CONFLICT_ACTION_IGNORE;
                    tempAction <= CONFLICT_ACTION_MERGE_RECORDS; tempAction <<= 1)
            {
                if ((possibleActions & tempAction) == tempAction)
                {
                    resolutionOptionsApp1.Add((eConflictResolutionOptions)tempAction);
                }
            }
            return resolutionOptionsApp1;
        }


        /// <summary>
        /// Gets the possible resolution options for the given conflict for the second translator
        /// </summary>
        /// <returns>Returns the possible resolution options for the given conflict for the second translator</returns>
        public Object GetResolutionOptionsForApp2()
        {
            if (resolutionOptionsApp2 == null)
            {
                resolutionOptionsApp2 = new List<eConflictResolutionOptions>();
            }
            else
            {
                resolutionOptionsApp2.Clear();
            }

            int possibleActions = 0;
            try
            {
                possibleActions = engineConflictInformation.get_PossibleActions(
                    appId2, GetApplication2RecordId());
            }
            catch (Exception)
            {
                // On failure the cleared empty list is returned.
                return resolutionOptionsApp2;
            }

            int tempAction;
            // Tests each single bit from 0x1 to 0x100, adding options in ascending bit order.
            for (tempAction = CONFLICT_ACTION_IGNORE;
                    tempAction <= CONFLICT_ACTION_MERGE_RECORDS; tempAction <<= 1)
            {
                if ((possibleActions & tempAction) == tempAction)
                {
                    resolutionOptionsApp2.Add((eConflictResolutionOptions)tempAction);
                }
            }
            return resolutionOptionsApp2;
        }


        /// <summary>
        /// Gets the first possible resolution option for the first translator
        /// </summary>
        /// <returns>Returns the first possible resolution option for the first translator</returns>
        public eConflictResolutionOptions GetFirstconflictResolutionOptionForApp1()
        {
            // Resets the cursor only; the cached list is reused and not refreshed from the engine.
            this.conflictResolutionIndexApp1 = 0;
            return GetNextconflictResolutionOptionForApp1();
        }


        /// <summary>
        /// Gets the first possible resolution option for the second translator
        /// </summary>
        /// <returns>Returns the first possible resolution option for the second translator</returns>
        public eConflictResolutionOptions GetFirstconflictResolutionOptionForApp2()
        {
            // Resets the cursor only; the cached list is reused and not refreshed from the engine.
            this.conflictResolutionIndexApp2 = 0;
            return GetNextconflictResolutionOptionForApp2();
        }


        /// <summary>
        /// Gets the next possible resolution option for the first translator
        /// </summary>
        /// <returns>Returns the next possible resolution option for the first translator</returns>
        public eConflictResolutionOptions GetNextconflictResolutionOptionForApp1()
        {
            if (resolutionOptionsApp1 == null)
            {
                // Builds the list on first use; after that the cached list is used until
                // GetResolutionOptionsForApp1 is called again.
                GetResolutionOptionsForApp1();
            }

            if (resolutionOptionsApp1 != null && conflictResolutionIndexApp1 >= 0 &&
                conflictResolutionIndexApp1 < resolutionOptionsApp1.Count)
            {
                // ActionInvalid marks the end of the options, since it is never added to the list.
                return resolutionOptionsApp1[conflictResolutionIndexApp1++];
            }
            else
            {
                return eConflictResolutionOptions.ActionInvalid;
            }
        }


        /// <summary>
        /// Gets the next possible resolution option for the second translator
        /// </summary>
        /// <returns>Returns the next possible resolution option for the second translator</returns>
        public eConflictResolutionOptions GetNextconflictResolutionOptionForApp2()
        {
            if (resolutionOptionsApp2 == null)
            {
                // Builds the list on first use; after that the cached list is used until
                // GetResolutionOptionsForApp2 is called again.
                GetResolutionOptionsForApp2();
            }

            if (resolutionOptionsApp2 != null && conflictResolutionIndexApp2 >= 0 &&
                conflictResolutionIndexApp2 < resolutionOptionsApp2.Count)
            {
                // ActionInvalid marks the end of the options, since it is never added to the list.
                return resolutionOptionsApp2[conflictResolutionIndexApp2++];
            }
            else
            {
                return eConflictResolutionOptions.ActionInvalid;
            }
        }


        /// <summary>
        /// Returns whether the user has resolved the conflict for the first translator
        /// </summary>
        /// <returns>Returns true if user has resolved the conflict for the first translator</returns>
        public bool IsApp1ConflictResolved()
        {
            bool status = false;
            try
            {
                // Any nonzero engine value counts as resolved; a failed call reads as unresolved.
                int iResolved = engineConflictInformation.get_Resolved(appId1,
                    GetApplication1RecordId());

                status = (0 != iResolved);
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Returns whether the user has resolved the conflict for the second translator
        /// </summary>
        /// <returns>Returns true if user has resolved the conflict for the second translator</returns>
        public bool IsApp2ConflictResolved()
        {
            bool status = false;
            try
            {
                int iResolved = engineConflictInformation.get_Resolved(appId2,
                    GetApplication2RecordId());
                status = (0 != iResolved);
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Sets whether the user has resolved the conflict for the first translator
        /// </summary>
        /// <param name="isResolved">Value to set the resolution flag to</param>
        /// <returns>Returns true if user has resolved the conflict for the first translator</returns>
        public bool SetApp1ConflictResolved(bool isResolved)
        {
            bool status = false;
            try
            {
                // The engine takes the flag as 1 or 0; the return value reports that the call went
                // through, not the flag.
                int iResolved = isResolved ? 1 : 0;
                engineConflictInformation.set_Resolved(appId1,
                    GetApplication1RecordId(), iResolved);
                status = true;
            }
            catch (Exception)
            {
            }

            return status;
        }


        /// <summary>
        /// Sets whether the user has resolved the conflict for the second translator
        /// </summary>
        /// <param name="isResolved">Value to set the resolution flag to</param>
        /// <returns>Returns true if user has resolved the conflict for the second translator</returns>
        public bool SetApp2ConflictResolved(bool isResolved)
        {
            bool status = false;
            try
            {
                // The engine takes the flag as 1 or 0; the return value reports that the call went
                // through, not the flag.
                int iResolved = isResolved ? 1 : 0;
                engineConflictInformation.set_Resolved(appId2,
                    GetApplication2RecordId(), iResolved);
                status = true;
            }
            catch (Exception)
            {
            }

            return status;
        }
    }
}
