using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using NorriRix;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// An object containing information about a Field.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IField))]
    public class Field : IField
    {
        /// <summary>
        /// Every property reads straight through to the engine field on each access; nothing is
        /// cached in this wrapper.
        /// </summary>
        IRField engineField = null;
        internal Field(IRField field)
        {
            engineField = field;
        }

        /// <summary>
        /// Id of the field.
        /// </summary>
        public string Id { get { return engineField.Id; } }

        /// <summary>
        /// Name of the field.
        /// </summary>
        public string Name { get { return engineField.Name; } }

        /// <summary>
        /// Type of the field. This is a bitmask described in IRField Flags.h.
        /// </summary>
        public int Type { get { return engineField.Type; } }

        /// <summary>
        /// Flags of the field. This is bitflag described in IRField Flags.h.
        /// </summary>
        public int Flags { get { return engineField.Flags; } }

        /// <summary>
        /// Order of the field.
        /// </summary>
        public int DisplayOrder {
            get
            {
                return engineField.DisplayOrder;
            }
            set
            {
                // Writes straight to the engine field; whether the new order persists depends on a
                // later save of the mapping.
                engineField.DisplayOrder = value;
            }
        }
    }

    /// <summary>
    /// A list of <see cref="Field"/>s. 
    /// </summary>
    [ComDefaultInterface(typeof(IFieldList))]
    [ClassInterface(ClassInterfaceType.None)]
    public class FieldList : IFieldList
    {
        IRFields engineFields = null;
        /// <summary>
        /// Cursor shared by GetFirstField, GetNextField and GetFieldList, so GetFieldList resets
        /// any iteration a caller has in progress.
        /// </summary>
        int fieldIndex = 0;
        internal FieldList(IRFields fields)
        {
            engineFields = fields;
            fieldIndex = 0;
        }

        /// <summary>
        /// The number of elements in the list.
        /// </summary>
        public int Count
        {
            // Queried from the engine on every access, so the loop bound in GetNextField follows
            // the engine's current count.
            get { return engineFields.Count; }
        }

        /// <summary>
        /// Returns a list of <see cref="Field"/>.
        /// </summary>
        /// <returns></returns>
        public object GetFieldList()
        {
            List<Field> returnList = null;
            returnList = new List<Field>();
            // Built from GetFirstField and GetNextField, so the first engine entry that is null or
            // that throws ends the list early.
            for (Field item = GetFirstField(); item != null; item = GetNextField())
                returnList.Add(item);
            return returnList;
        }

        /// <summary>
        /// Returns a pointer to the first <see cref="Field"/> in the list.
        /// <para>
        ///  This also resets the internal offset for this <see cref="FieldList"/> object to the first position in the list.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public Field GetFirstField()
        {
            fieldIndex = 0;
            return GetNextField();
        }

        /// <summary>
        /// Returns a pointer to the next <see cref="Field"/> in the list.
        /// </summary>
        /// <returns></returns>
        public Field GetNextField()
        {
            Field field = null;

            // A cursor already past Count keeps returning null until GetFirstField resets it.
            if ((fieldIndex >= 0) && (fieldIndex < Count))
            {
                try
                {
                    // The index advances before the element is checked, so a null entry at this
                    // position is stepped over on the next call.
                    IRField engineField = engineFields[fieldIndex++];
                    if (engineField != null) field = new Field(engineField);
                }
                catch (Exception) { }
            }

            return field;
        }

        /// <summary>
        /// Returns the <see cref="Field"/> with the specified ID. 
        /// </summary>
        /// <param name="fieldId">The id of the <see cref="Field"/> to return</param>
        /// <returns></returns>
        public Field GetField(string fieldId)
        {
            Field retVal = null;

            try
            {
                IRField engineField = engineFields.get_Field(fieldId);
                // An unknown id, or an engine exception, gives null rather than throwing.
                if (engineField != null) retVal = new Field(engineField);
            }
            catch (Exception) { }

            return retVal;
        }
    }

    /// <summary>
    /// The <see cref="FieldMapping"/> object contains a list of fields for the First Sync App and
    /// Second Sync App. It contains the functionality to link and move any field in
    /// First Sync App to any field in the Second Sync App. It can also have user configurable
    /// separators for each link.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFieldMapping))]
    public class FieldMapping : IFieldMapping
    {
        /// <summary>
        /// Null when the engine call in the constructor fails. Most members then return their
        /// failure value, but the id, name and count properties dereference it directly and would
        /// throw.
        /// </summary>
        IRFieldMapping engineMapping = null;
        IRSyncEngine2 syncEngine = null;
        Contracts.Contract contract = null;
        int contractId = -1;

        internal FieldMapping(IRSyncEngine2 syncEngine, Contracts.Contract contract, int maxRecordsToDisplay, bool reverseAppOrder)
        {
            this.syncEngine = syncEngine;
            this.contract = contract;
            this.contractId = contract.ContractId;
            engineMapping = null;
            try
            {
                // The engine expects an integer flag here, so reverseAppOrder is passed as 1 or 0.
                engineMapping = this.syncEngine.GetFieldMapping(contractId, reverseAppOrder == true ? 1 : 0, maxRecordsToDisplay);
            }
            catch (Exception e)
            {
                // The failure is recorded on the shared API error object instead of being thrown,
                // so callers must check that object or the return values.
                SyncAPI.Error.SetAPIErrorWithXmlString(e.Message);
                engineMapping = null;
            }
        }

        /// <summary>
        /// Sync contract id for this mapping.
        /// </summary>
        public int ContractId
        {
            get { return contractId; }
        }

        /// <summary>
        /// Default Sync App trans ID.
        /// </summary>
        public int DefaultAppId
        {
            // Reads from engineMapping without the null check used elsewhere, so it throws when
            // the mapping failed to load.
            get { return engineMapping.GetSrcTransAppId(); }
        }

        /// <summary>
        /// Sync Other App trans ID.
        /// </summary>
        public int OtherAppId
        {
            get { return engineMapping.GetDstTransAppId(); }
        }

        /// <summary>
        /// Default Sync App display app name.
        /// </summary>
        public string DefaultTransAppDisplayName
        {
            get { return engineMapping.GetSrcTransAppDisplayName(); }
        }

        /// <summary>
        /// Other Sync App display app name.
        /// </summary>
        public string OtherTransAppDisplayName
        {
            get { return engineMapping.GetDstTransAppDisplayName(); }
        }

        /// <summary>
        /// Number of fields in default grid list.
        /// </summary>
        public int DefaultFieldCount
        {
            get { return engineMapping.GetSrcFieldCount(); }
        }

        /// <summary>
        /// Number of fields in other grid list.
        /// </summary>
        public int OtherFieldCount
        {
            get { return engineMapping.GetDstFieldCount(); }
        }

        /// <summary>
        /// Fields for Default Sync App.
        /// </summary>
        public FieldList DefaultFieldsList
        {
            get
            {
                FieldList retVal = null;
                if (engineMapping == null) return retVal;

                try
                {
                    IRFields engineSrcFields = engineMapping.GetSrcFields();
                    if (engineSrcFields != null) retVal = new FieldList(engineSrcFields);
                }
                catch (Exception) { }

                return retVal;
            }
        }

        /// <summary>
        /// Fields for Other Sync App.
        /// </summary>
        public FieldList OtherFieldsList 
        {
            get
            {
                FieldList retVal = null;
                if (engineMapping == null) return retVal;

                try
                {
                    IRFields engineDstFields = engineMapping.GetDstFields();
                    if (engineDstFields != null) retVal = new FieldList(engineDstFields);
                }
                catch (Exception) { }

                return retVal;
            }
        }

        /// <summary>
        /// Returns the position of the default field's link at the given index.
        /// </summary>
        /// <param name="index">Index of the field.</param>
        /// <returns>Position of the field.</returns>
        public int GetDefaultFieldPosition(int index)
        {
            // -1 is returned both when no mapping is loaded and when the engine call throws, so it
            // cannot tell those cases apart from each other.
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetSrcFieldPosition(index);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the position of the other field's link at the given index.
        /// </summary>
        /// <param name="index">Index of the field.</param>
        /// <returns>Position of the field.</returns>
        public int GetOtherFieldPosition(int index)
        {
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetDstFieldPosition(index);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Checks to see if the given fields are linked.
        /// </summary>
        /// <param name="defaultFieldId">Default sync app field Id.</param>
        /// <param name="otherFieldId">Other sync app field Id.</param>
        /// <returns>true if the fields are linked, false otherwise.</returns>
        public bool FieldsAreLinked(string defaultFieldId, string otherFieldId)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // The engine reports the result as an integer; any non-zero value means the fields
                // are linked.
                retVal = (0 != engineMapping.FieldsAreLinked(defaultFieldId, otherFieldId));
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Checks to see if the given fields are linked and linked properly.
        /// </summary>
        /// <param name="defaultFieldId">Default sync app field Id.</param>
        /// <param name="otherFieldId">Other sync app field Id.</param>
        /// <returns>true if the fields are linked and properly, false otherwise.</returns>
        public bool LinkIsValid(string defaultFieldId, string otherFieldId)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = (0 != engineMapping.LinkIsValid(defaultFieldId, otherFieldId));
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the number of other fields that the given default field is linked to.
        /// </summary>
        /// <param name="fieldId">Default Sync App field Id.</param>
        /// <returns>Number of other fields that the given default field is linked to.</returns>
        public int GetDefaultFieldLinkCount(string fieldId)
        {
            // -1 means the count could not be read, which is different from a valid count of zero.
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetSrcLinkCount(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the number of default fields that the given other field is linked to.
        /// </summary>
        /// <param name="fieldId">Other Sync App field Id.</param>
        /// <returns>Number of default fields that the given other field is linked to.</returns>
        public int GetOtherFieldLinkCount(string fieldId)
        {
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetDstLinkCount(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the list of other fields that the given default field is linked to.
        /// </summary>
        /// <param name="fieldId">Default Sync App field Id.</param>
        /// <returns>list of other fields that the given default field is linked to.</returns>
        public FieldList GetDefaultLinkedFieldsList(string fieldId)
        {
            FieldList retVal = null;
            if (engineMapping == null) return retVal;

            try
            {
                IRFields engineLinkedFields = engineMapping.GetSrcLinkedFields(fieldId);
                if (engineLinkedFields != null) retVal = new FieldList(engineLinkedFields);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the list of default fields that the given other field is linked to.
        /// </summary>
        /// <param name="fieldId">Other Sync App field Id.</param>
        /// <returns>list of default fields that the given other field is linked to.</returns>
        public FieldList GetOtherLinkedFieldsList(string fieldId)
        {
            FieldList retVal = null;
            if (engineMapping == null) return retVal;

            try
            {
                IRFields engineLinkedFields = engineMapping.GetDstLinkedFields(fieldId);
                if (engineLinkedFields != null) retVal = new FieldList(engineLinkedFields);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the default field's index from the field's Id.
        /// </summary>
        /// <param name="fieldId">Default Sync App field Id.</param>
        /// <returns>Index of the default field.</returns>
        public int GetDefaultFieldIndexForFieldId(string fieldId)
        {
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetSrcFieldIdxForFieldId(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the other field's index from the field's Id.
        /// </summary>
        /// <param name="fieldId">Other Sync App field Id.</param>
        /// <returns>Index of the other field.</returns>
        public int GetOtherFieldIndexForFieldId(string fieldId)
        {
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetDstFieldIdxForFieldId(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the link order for the given pair of fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <returns>the link order for the selected pair of fields.</returns>
        public int GetLinkOrder(string defaultFieldId, string otherFieldId)
        {
            int retVal = -1;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetLinkOrder(defaultFieldId, otherFieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Sets the link order of the given pair of fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <param name="linkOrder">link order for the selected pair of fields.</param>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool SetLinkOrder(string defaultFieldId, string otherFieldId, int linkOrder)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // A true result only means the engine call did not throw, not that linkOrder was
                // accepted or changed anything.
                engineMapping.SetLinkOrder(defaultFieldId, otherFieldId, linkOrder);
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the field separator for the given pair of fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <returns>the field separator for the selected pair of fields.</returns>
        public string GetFieldSeparator(string defaultFieldId, string otherFieldId)
        {
            // Null means the separator could not be read; an empty string may still be a separator
            // the engine actually returned.
            string retVal = null;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetSeparator(defaultFieldId, otherFieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Sets the field separator of the given pair of fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <param name="fieldSeparator">Field separator for the given pair of fields.</param>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool SetFieldSeparator(string defaultFieldId, string otherFieldId, string fieldSeparator)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.SetSeparator(defaultFieldId, otherFieldId, fieldSeparator);
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Links the given pair of fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool CreateLink(string defaultFieldId, string otherFieldId)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.CreateLink(defaultFieldId, otherFieldId);
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Removes the link between the given fields.
        /// </summary>
        /// <param name="defaultFieldId">Default Sync App field Id.</param>
        /// <param name="otherFieldId">Other Sync App field Id.</param>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool RemoveLink(string defaultFieldId, string otherFieldId)
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.RemoveLink(defaultFieldId, otherFieldId);
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Removes all the links.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool RemoveAllLinks()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.RemoveAllLinks();
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Loads the default mapping.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool LoadDefaultMapping()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.LoadDefaultMapping();
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Saves the mapping permanently and sets the force Full Sync flag to true.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool SaveMapping()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // Full sync is forced before the settings are saved, so the flag is part of the
                // saved state. If the save throws, the flag may already be set.
                contract.ForceFullSync();
                syncEngine.SaveSettingsEx(contractId, SaveSettingsExFlags.SaveSettingsExFlags_Default);
                retVal = true;
                // Runs only after a successful save. If it throws, the catch records an error even
                // though retVal is already true and is still returned.
                SyncObject.Instance.ResetTranslatorsInternal();
            }
            catch (Exception e)
            {
                // Unlike most members, this one records the failure on the API error object as
                // well as returning false.
                SyncAPI.Error.SetAPIErrorWithXmlString(e.Message);
            }

            return retVal;
        }


        /// <summary>
        /// Restores the current mapping.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool RestoreCurrentMapping()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // Undoes the edits that have not been saved yet; it has no effect on mappings that
                // SaveMapping already stored.
                engineMapping.RestoreCurrentMapping();
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Rearranges the fields in the field list for easier mapping.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool ArrangeLinks()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.ArrangeLinks();
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the current links data to populate the mapping dialog.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool LoadFieldDataForDisplay()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                engineMapping.LoadFieldData();
                retVal = true;
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Moves the current default record to the first record.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool MoveFirstDefaultRecord()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // The engine returns zero when there is no first record, for example when no
                // preview data is loaded, so this can be false even without an exception.
                int success = engineMapping.MoveFirstSrcRecord();
                retVal = (success == 0 ? false : true);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Moves the current other record to the first record.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool MoveFirstOtherRecord()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                int success = engineMapping.MoveFirstDstRecord();
                retVal = (success == 0 ? false : true);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Moves the current default record to the next record.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool MoveNextDefaultRecord()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                // Zero from the engine, for example past the last record, maps to false. Callers
                // can loop until false.
                int success = engineMapping.MoveNextSrcRecord();
                retVal = (success == 0 ? false : true);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Moves the current other record to the next record.
        /// </summary>
        /// <returns>true if the function is successful, false otherwise.</returns>
        public bool MoveNextOtherRecord()
        {
            bool retVal = false;
            if (engineMapping == null) return retVal;

            try
            {
                int success = engineMapping.MoveNextDstRecord();
                retVal = (success == 0 ? false : true);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the default field's value at the current record.
        /// </summary>
        /// <param name="fieldId">Field Id.</param>
        /// <returns>Default field's value at the current record.</returns>
        public string GetDefaultFieldValue(string fieldId)
        {
            string retVal = null;
            if (engineMapping == null) return retVal;

            try
            {
                // The value comes from the engine's current default record, as positioned by the
                // Move methods, and is null on failure.
                retVal = engineMapping.GetSrcFieldValue(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Returns the other field's value at the current record.
        /// </summary>
        /// <param name="fieldId">Field Id.</param>
        /// <returns>Other field's value at the current record.</returns>
        public string GetOtherFieldValue(string fieldId)
        {
            string retVal = null;
            if (engineMapping == null) return retVal;

            try
            {
                retVal = engineMapping.GetDstFieldValue(fieldId);
            }
            catch (Exception) { }

            return retVal;
        }
    }
}
