using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// The SyncPreviewRecord class allows examination of an application record that is the subject
    /// of a SyncPreview.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A SyncPreviewRecord can represent a record from an application, a change or a conflict. 
    /// </para>
    /// <para>
    /// A SyncPreviewRecord contains a list of individual fields that the application has changed since
    /// the last synchronization and the changes have not yet been pushed to the database.
    /// The SyncPreviewRecord provides access to retrieve the fields and check the data for that field. 
    /// </para>
    /// </remarks>
    public class SyncPreviewRecord : INotifyPropertyChanged
    {
        #region definitions
        /// <summary>
        /// Action to resolve the conflicts.
        /// </summary>
        public enum RecordAction
        {
            /// <summary>
            ///  Synchronize this change and copy it to both applications
            /// </summary>
            Sync,
            /// <summary>
            /// Don't synchronize this change (IGNORE) and make no modifications
            /// </summary>
            DoNotSync, 
            /// <summary>
            /// Copy the record to both applications
            /// </summary>
            CopyBoth,  
            /// <summary>
            /// Copy the record (which was created on application 2) to application 1.
            /// </summary>
            AddToDefault,
            /// <summary>
            /// Copy the record (which was created on application 1) to application 2.
            /// </summary>
            AddToOther,
            /// <summary>
            /// Remove the record from the application 1.
            /// </summary>
            RemoveFromDefault,
            /// <summary>
            /// Remove the record from the application 2.
            /// </summary>
            RemoveFromOther,
            /// <summary>
            /// Update the record on the application 1 with the changes from application 2.
            /// </summary>
            OverWriteDefault,
            /// <summary>
            /// Update the record on the application 2 with the changes from the application 1
            /// </summary>
            OverWriteOther,
            /// <summary>
            /// Copy the record (which was updated on both applications) to both applications,
            /// with any conflicting fields blanked out.
            /// </summary>
            MergeBoth,
            Duplicate = MergeBoth
        }

        /// <summary>
        /// The status of a record.
        /// </summary>
        public enum RecordStatus
        {
            /// <summary>
            /// No conflict, error or warning
            /// </summary>
            OK,
            /// <summary>
            /// The record has a warning
            /// </summary>
            Warning, 
            /// <summary>
            ///  The record has an error
            /// </summary>
            Error, 
            /// <summary>
            ///  The record has a conflict.
            /// </summary>
            Conflict
        }
        /// <summary>
        /// The type of change contained in the SyncPreviewRecord.
        /// </summary>
        public enum RecordType
        {
            /// <summary>
            /// Change type unknown.  This should not happen; if it does it is an indication that some other error occurred.
            /// </summary>
            Unknown, 
            /// <summary>
            /// New record
            /// </summary>
            Add, 
            /// <summary>
            /// Existing Record was modified
            /// </summary>
            Modify, 
            /// <summary>
            /// Record was deleted.
            /// </summary>
            Delete
        }


        /// <summary>
        /// Completion status of a task record.
        /// </summary>
        public enum TaskCompletionStatus
        {
            /// <summary>
            /// 0	Not Started - task has not been started
            /// </summary>
            NotStarted = 0,
            /// <summary>
            /// 2	In Progress - contact has been made, and the task is currently being worked on
            /// </summary>
            InProgress = 2,
            /// <summary>
            /// 4	Task is Complete
            /// </summary>
            Completed = 4,
            /// <summary>
            /// 6	Task has been Started and is Waiting on someone else
            /// </summary>
            Waiting = 6,
            /// <summary>
            /// 8	Task has been put off to be completed at a later date
            /// </summary>
            Deferred = 8
        }
        /// <summary>
        /// The priority of a task record
        /// </summary>
        public enum TaskPriority
        {
            /// <summary>
            /// No priority
            /// </summary>
            None = -1,
            /// <summary>
            /// Low priority
            /// </summary>
            Low = 0,
            /// <summary>
            /// Normal priority
            /// </summary>
            Normal = 1,
            /// <summary>
            /// High priority
            /// </summary>
            High = 2
        }
        #endregion
        #region Fields
        private string _recordID;
        private RecordAction _recordAction;
        private RecordType _recordType;
        private string _linkedRecordID;
        private List<RecordField> _fields = new List<RecordField>();
        private RecordStatus _recordStatus;
        private SyncPreviewContract _syncPreviewContract = null;
        private Conflict _conflict = null;
        private DeleteConfirmationEntry _deleteConfirmation = null;
        private List<ErrorWarning> _errors = null;
        private List<ErrorWarning> _warnings = null;
        private int _appId;
        #endregion
        #region Accessors
        /// <summary>
        /// Returns the conflict resolution information for this record.  
        /// If you have a SyncPreviewRecord that is a conflict, may be returned
        /// from SyncPreviewContract.GetConflicts().
        /// </summary>
        public Conflict Conflict
        {
            get
            {
                return _conflict;
            }
        }

        /// <summary>
        /// Gets the deletion confirmation information for this record.
        /// </summary>
        public DeleteConfirmationEntry DeleteConfirmationEntry
        {
            get
            {
                return _deleteConfirmation;
            }
        }

        /// <summary>
        /// Returns the error information for this record.
        /// </summary>
        public List<ErrorWarning> Errors
        {
            get
            {
                return _errors;
            }
        }
        /// <summary>
        /// Returns the warning information for this record.
        /// </summary>
        public List<ErrorWarning> Warnings
        {
            get
            {
                return _warnings;
            }
        }
        /// <summary>
        /// Returns true if the record has conflict resolution information
        /// </summary>
        public bool HasConflict
        {
            get
            {
                return (_conflict != null);
            }
        }
        /// <summary>
        /// Returns true if the record has a deletion confirmation
        /// </summary>
        public bool HasDeleteConfirmation
        {
            get
            {
                return (_deleteConfirmation != null);
            }
        }
        /// <summary>
        /// Returns true if the record has an error.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return (_errors!=null && _errors.Count > 0);
            }
        }
        /// <summary>
        /// Returns true if the record has a warning
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return (_warnings != null && _warnings.Count > 0);
            }
        }
        /// <summary>
        /// Returns or sets the type of sync action to be performed for this record.
        /// </summary>
        public RecordAction Action
        {
            get
            {
                return _recordAction;
            }
            set
            {
                SetRecordAction(value);
            }
        }

        /// <summary>
        /// Obtains the type of change represented by this record.
        /// </summary>
        public RecordType Type
        {
            get
            {
                return _recordType;
            }
        }

        /// <summary>
        /// Obtains the value associated with the record id field.
        /// </summary>
        public String ID
        {
            get
            {
                return _recordID;
            }
        }

        /// <summary>
        /// Gets the record ID of the linked record.
        /// </summary>
        public String LinkedID
        {
            get
            {
                return _linkedRecordID;
            }
        }

        /// <summary>
        /// Obtains the value of the fields that are keys to this record.
        /// </summary>
        public String Data
        {
            get
            {
                int count = _fields.Count;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    RecordField rf = _fields[i];
                    // summary (key) field
                    if (rf.IsSummary)
                    {
                        if (rf.Value.Length > 0)
                        {
                            // add a comma if this is not the first 
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }
                            sb.Append(rf.Value);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Obtains the status of this record:  none, error, warning or conflict.
        /// </summary>
        public RecordStatus Status
        {
            get
            {
                return _recordStatus;
            }
        }

        /// <summary>
        /// Obtains the owning SyncPreviewContract.
        /// </summary>
        public SyncPreviewContract SyncPreviewContract
        {
            get
            {
                return _syncPreviewContract;
            }
        }

        /// <summary>
        /// Obtains the list of all fields for this record.
        /// </summary>
        public List<RecordField> Fields
        {
            get
            {
                return _fields;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor with a conflict table.
        /// </summary>
        /// <param name="syncPreviewContract">Parent object</param>
        /// <param name="type">Type of change</param>
        /// <param name="appId">App id</param>
        /// <param name="conflictsDictionary">Table of conflicts</param>
        /// <param name="allErrors">All errors</param>
        /// <param name="allDeletes">All deletes</param>
        public SyncPreviewRecord(SyncPreviewContract syncPreviewContract, RecordType type, int appId, Dictionary<string, Conflict> conflictsDictionary, IList<ErrorWarning> allErrors, IList<DeleteConfirmationEntry> allDeletes)
        {
            _syncPreviewContract = syncPreviewContract;

            SyncStatus syncStatus = syncPreviewContract.SyncPreview.SyncStatus;

            _recordType = type;
            _appId = appId;
            _recordID = syncStatus.GetRecordId();

            _linkedRecordID = syncStatus.GetLinkedRecordId();

            SyncStatusField syncField = syncStatus.GetFirstField();
            while (syncField != null)
            {
                RecordField field = new RecordField(syncField.Name);
                field.Id = syncField.FieldId;
                field.LinkedId = syncField.LinkedFieldId;
                field.IsSummary = syncField.IsSummaryField;
                field.IsConflicted = syncField.IsConflicted;
                field.IsModified = syncField.IsModified;
                field.FieldType = syncField.FieldType;
                field.FieldFlags = syncField.FieldFlags;
          
                field.Value = syncStatus.GetFieldValue(field.Id, "", "", "");
                _fields.Add(field);
                syncField = syncStatus.GetNextField();
            }

            // Look for any delete records
            if (syncPreviewContract.SyncPreview.InitialPreview)
            {
                foreach (DeleteConfirmationEntry entry in allDeletes)
                {
                    if (entry.RecordId == this._recordID)
                    {
                        _deleteConfirmation = entry;
                        break;
                    }
                }
            }

            // See if there are any errors or warnings
            foreach (ErrorWarning error in allErrors)
            {
                if (error.RecordId == _recordID || error.RecordId == _linkedRecordID)
                {
                    if (error.RecordType == ErrorWarning.EWType.ErrorType)
                    {
                        if (_errors == null)
                        {
                            _errors = new List<ErrorWarning>();
                        }
                        _errors.Add(error);
                    }
                    else
                    {
                        if (_warnings == null)
                        {
                            _warnings = new List<ErrorWarning>();
                        }
                        _warnings.Add(error);
                    }
                }
            }
            // if there's an entry in the collection for this record, note that
            // we're conflicted.
            if (syncPreviewContract.SyncPreview.InitialPreview)
            {
                string app1RecordId = SyncPreviewContract.App1RecordIdPrefix + _recordID;
                string app2RecordId = SyncPreviewContract.App2RecordIdPrefix + _recordID;
                Conflict ctmp = null;
                bool got = conflictsDictionary.TryGetValue(app1RecordId, out ctmp);
                if (!got)
                {
                    got = conflictsDictionary.TryGetValue(app2RecordId, out ctmp);
                }
                if (got)
                {
                    // if this is an early-conflict preview, we include both resolved and unresolved conflicts
                    // if it's not an early conflict preview, we only include unresolved conflicts
                    // note that empty early conflict previews will sometimes be generated because of a lack 
                    // of persistance on the PIM engine, particularly in the tfk case.  Even if the conflict exists,
                    // the engine will not know about it at early conflict preview.  
                    // We don't need to check for 'unresolved' conflicts.  The conflict
                    // SIS filter in the engine checks for us.  During the early conflict filter, we only 
                    // see unresolved conflicgs, and then, in this case, we arrange to resolve them later.
                    // These conflict objects look "resolved", but, that's OK.
                    if (syncPreviewContract.SyncPreview.IsEarlyConflictPreview ||
                        !ctmp.IsApp1ConflictResolved() ||
                                  !ctmp.IsApp2ConflictResolved()
                                 )
                    {
                        _conflict = ctmp;
                    }
                }
            }
            if (_conflict != null)
            {
                // Set a record status
                _recordStatus = RecordStatus.Conflict;
                _recordAction = ConflictResolutionOptionToRecordAction(_conflict.GetResolutionActionForApp1());
            }
            else if (_errors != null)
            {
                _recordStatus = RecordStatus.Error;
                _recordAction = RecordAction.DoNotSync;
            }
            else if (_warnings != null)
            {
                _recordStatus = RecordStatus.Warning;
                bool retain = true;
                foreach (ErrorWarning warning in _warnings)
                {
                    if (warning.Action == ErrorWarning.EWAction.DoNotSync)
                    {
                        retain = false;
                        break;
                    }
                }
                _recordAction = retain == true ? RecordAction.Sync : RecordAction.DoNotSync;
            }
            else
            {
                _recordStatus = RecordStatus.OK;
                _recordAction = RecordAction.Sync;
                // Deleted records in that collection default to 'don't delete'
                if (_deleteConfirmation != null && _deleteConfirmation.Action == DeleteConfirmation.DeleteRecordAction.RetainRecord)
                {
                    _recordAction = RecordAction.DoNotSync;
                }
            }
        }

        /// <summary>
        /// Given an application record by ID, create a utility object
        /// represeting that record.
        /// </summary>
        /// <param name="syncPreviewContract">Parent object</param>
        /// <param name="type">Type of change</param>
        /// <param name="appId">Db id</param>
        /// <param name="recordId">Record ID</param>
        /// <param name="linkedRecorId"># If this is a merge record</param>
        public SyncPreviewRecord(SyncPreviewContract syncPreviewContract, RecordType type, int appId, string recordId, string linkedRecorId )
        {
            _syncPreviewContract = syncPreviewContract;

            SyncStatus syncStatus = syncPreviewContract.SyncPreview.SyncStatus;

            _recordType = type;
            _appId = appId;
            _recordID = recordId;
            _linkedRecordID = linkedRecorId;

            SyncStatusField syncField = null;
            if (type == RecordType.Delete)
            {
                syncField = syncStatus.GetFirstField();
            }
            else
            {
                syncField = syncStatus.GetFirstUnmodifiedField();
            }
            while (syncField != null)
            {
                RecordField field = new RecordField(syncField.Name);
                field.Id = syncField.FieldId;
                field.LinkedId = syncField.LinkedFieldId;
                field.IsSummary = syncField.IsSummaryField;
                field.IsConflicted = syncField.IsConflicted;
                field.IsModified = syncField.IsModified;
                field.FieldType = syncField.FieldType;
                field.FieldFlags = syncField.FieldFlags;
                _fields.Add(field);
                if (type == RecordType.Delete)
                {
                    syncField = syncStatus.GetNextField();
                }
                else
                {
                    syncField = syncStatus.GetNextUnmodifiedField();
                }
            }

            // Now that all the fields are known, get the values.
            int count = _fields.Count;
            for(int i=0; i<count; i++)
            {
                RecordField field = _fields[i];
                if (type == RecordType.Delete)
                {
                    field.Value = syncStatus.GetFieldValue(field.Id, "", "", "");
                }
                else
                {
                    field.Value = syncStatus.GetUnmodifiedFieldValue(field.Id, "", "", "");
                }
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="src">Source object</param>
        public SyncPreviewRecord(SyncPreviewRecord src)
        {
            _recordAction = src._recordAction;
            _recordType = src._recordType;
            _appId = src._appId;
            _recordID = src._recordID;
            _linkedRecordID = src._linkedRecordID;
            _recordStatus = src._recordStatus;
            _syncPreviewContract = src._syncPreviewContract;
            foreach (RecordField field in src._fields)
            {
                _fields.Add(new RecordField(field));
            }
            _conflict = src._conflict;
            _deleteConfirmation = src._deleteConfirmation;
            _errors = src._errors;
            _warnings = src._warnings; 
        }

        #endregion

        #region Event functions
        /// <summary>
        /// Event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Meta helpers
        /// <summary>
        /// Helper function to get from the conflict resolution option
        /// to a record action state.
        /// </summary>
        /// <param name="option">Option state</param>
        /// <returns>Record action state</returns>
        static public RecordAction ConflictResolutionOptionToRecordAction(Conflict.eConflictResolutionOptions option)
        {

            switch(option)
            {
                case Conflict.eConflictResolutionOptions.ActionIgnore:
                    return RecordAction.DoNotSync;
                case Conflict.eConflictResolutionOptions.ActionCopyBoth:
                    return RecordAction.CopyBoth;
                case Conflict.eConflictResolutionOptions.AddToDevice:
                    return RecordAction.AddToDefault;
                case Conflict.eConflictResolutionOptions.AddToPIM:
                    return RecordAction.AddToOther;
                case Conflict.eConflictResolutionOptions.RemoveFromDevice:
                    return RecordAction.RemoveFromDefault;
                case Conflict.eConflictResolutionOptions.RemoveFromPim:
                    return RecordAction.RemoveFromOther;
                case Conflict.eConflictResolutionOptions.OverWriteDevice:
                    return RecordAction.OverWriteDefault;
                case Conflict.eConflictResolutionOptions.OverWritePim:
                    return RecordAction.OverWriteOther;
                case Conflict.eConflictResolutionOptions.MergeRecords:
                    return RecordAction.MergeBoth;
                default:
                    return RecordAction.Sync;
            }
        }

        /// <summary>
        /// Helper function to get from the record action state to
        /// the corresponding conflict resolution option state.
        /// </summary>
        /// <param name="action">Record action</param>
        /// <returns>Corresponding resolution option state</returns>
        static public Conflict.eConflictResolutionOptions RecordActionToConflictResolutionOption(RecordAction action)
        {
            switch(action)
            {
                case RecordAction.DoNotSync:
                    return Conflict.eConflictResolutionOptions.ActionIgnore;
                case RecordAction.CopyBoth:
                    return Conflict.eConflictResolutionOptions.ActionCopyBoth;
                case RecordAction.AddToDefault: // AddToDevice assumes that the default is the device
                    return Conflict.eConflictResolutionOptions.AddToDevice;
                case RecordAction.AddToOther: // AddToPIM assumes that the PIM is the non-default , 
                    return Conflict.eConflictResolutionOptions.AddToPIM;
                case RecordAction.RemoveFromDefault: // RemoveFromDevice assumes that the default is the device
                    return Conflict.eConflictResolutionOptions.RemoveFromDevice;
                case RecordAction.RemoveFromOther: // RemoveFromPim assumes that the PIM is the non-default , 
                    return Conflict.eConflictResolutionOptions.RemoveFromPim;
                case RecordAction.OverWriteDefault: // OverWriteDevice assumes that the default is the device
                    return Conflict.eConflictResolutionOptions.OverWriteDevice;
                case RecordAction.OverWriteOther: // OverWritePim assumes that the PIM is the non-default , 
                    return Conflict.eConflictResolutionOptions.OverWritePim;
                case RecordAction.MergeBoth:
                    return Conflict.eConflictResolutionOptions.MergeRecords;
                default:
                    return Conflict.eConflictResolutionOptions.ActionInvalid;
            }
        }
        #endregion


        #region Misc methods
        /// <summary>
        /// Strips out the fields that are consistent between the two devices for this record, leaving only 
        /// the conflict fields.
        /// </summary>
        [Obsolete("This method will be removed from the public interface in a subsequent release; use GetConflictedFieldRecord() instead.")]
        public void RemoveNonConflictFields()
        {
            List<RecordField> fields = new List<RecordField>();
            RemoveEmptyFields();
            foreach (RecordField rf in _fields)
            {
                if(rf.IsConflicted)
                {
                    fields.Add(rf);
                }
            }

            _fields = fields;
        }

        /// <summary>
        /// Remove all record fields that are not key fields
        /// </summary>
        [Obsolete("This method will be removed from the public interface in a subsequent release; use GetKeyFieldRecord() instead.")]
        public void RemoveNonKeyFields()
        {
            List<RecordField> fields = new List<RecordField>();
            foreach (RecordField rf in _fields)
            {
                if (rf.IsSummary)
                {
                    fields.Add(rf);
                }
            }

            _fields = fields;
        }

        private void RemoveUnmodifiedFields()
        {
            List<RecordField> fields = new List<RecordField>();
            foreach (RecordField rf in _fields)
            {
                if (rf.IsModified)
                {
                    fields.Add(rf);
                }
            }

            _fields = fields;
        }

        private void RemoveEmptyFields()
        {
            List<RecordField> fields = new List<RecordField>();
            bool found = false;
            RecordField foundRecord = null;
            RecordField foundWhere = null;
            foreach (RecordField rf in _fields)
            {
                if (rf.Value.Length > 0)
                {
                    // Special processing for recurrence type
                    if ((rf.FieldFlags & 0xFFFFL) == 6L)
                    {
                        foundWhere = rf;
                    }
                    else if ((rf.FieldFlags & 0xFFFFL) == 5L)
                    {
                        foundRecord = rf;
                    }
                    else
                    {
                        fields.Add(rf);
                        if ((rf.FieldFlags & 0xFFFFL) == 3L)
                        {
                            if (rf.Value.ToUpper() == "TRUE")
                            {
                                // Is a recur record
                                found = true;
                            }
                        }
                    }
                }
            }

            // Add special case last
            if (found == true)
            {
                if (foundWhere != null)
                {
                    fields.Add(foundWhere);
                }
                if (foundRecord != null)
                {
                    fields.Add(foundRecord);
                }
            }
            _fields = fields;
        }

        #endregion

        #region Extended helpers
        /// <summary>
        /// Creates a new sync preview record that lists only fields that were conflicted
        /// for a given record
        /// </summary>
        /// <returns>New msync preview record</returns>
        public SyncPreviewRecord GetConflictedFieldRecord()
        {
            SyncPreviewRecord sp = new SyncPreviewRecord(this);
            if (sp != null)
            {
                sp.RemoveNonConflictFields();
            }

            return sp;
        }

        /// <summary>
        /// Return a record with only the key fields
        /// </summary>
        /// <returns>new sync preview record</returns>
        public SyncPreviewRecord GetKeyFieldRecord()
        {
            SyncPreviewRecord sp = new SyncPreviewRecord(this);
            if (sp != null)
            {
                sp.RemoveNonKeyFields();
            }

            return sp;
        }

        /// <summary>
        /// Return a record that contains only the modified fields
        /// present in this record.  If there are no fields in the return record, 
        /// the record is NULL.  
        /// </summary>
        /// <returns>Record consisting of modified fields</returns>
        public SyncPreviewRecord GetModifiedFieldRecord()
        {
            SyncPreviewRecord sp = new SyncPreviewRecord(this);
            if (sp != null)
            {
                sp.RemoveUnmodifiedFields();
                if (sp.Fields.Count == 0)
                {
                    sp = null;
                }
            }
            return sp;
        }

        /// <summary>
        /// Given a device, build an object that contains all the fields that have 
        /// not been modified.
        /// </summary>
        /// <returns>Record consisting of unmodified fields</returns>
        public SyncPreviewRecord GetUnmodifiedFieldRecord()
        {
            SyncPreviewRecord sp = null;
            int contractIndex = _syncPreviewContract.SyncPreview.GetSelectedIndexOfContract(_syncPreviewContract.Contract);
            int appIndex = _syncPreviewContract.SyncPreview.SyncStatus.GetAppIndex(contractIndex, _appId);
            if (_syncPreviewContract.SyncPreview.SyncStatus.GoToDiffDbRecord(contractIndex, appIndex, _recordID))
            {
                sp = new SyncPreviewRecord(_syncPreviewContract, _recordType, _appId, _recordID, _linkedRecordID );
                if (sp != null)
                {
                    foreach (RecordField rf in _fields)
                    {
                        if (!rf.IsModified)
                        {
                            int nposition = 0;
                            foreach (RecordField rtf in sp.Fields)
                            {
                                if (rtf.Id.Equals(rf.Id))
                                {
                                    break;
                                }
                                nposition++;
                            }
                            sp.Fields.RemoveAt(nposition);
                        }

                    }
                }
            }
            return sp;
        }


        /// <summary>
        /// Creates a new SyncPreviewRecord with fields that contain user data, and which may be modified.  Note, the
        /// value of RecordID on the field will be set to empty string and will need to be updated by a device
        /// extender.
        /// </summary>
        /// <returns>a new sync preview record</returns>
        public SyncPreviewRecord GetPopulatedFieldRecord()
        {
            SyncPreviewRecord sp = new SyncPreviewRecord(this);
            if (sp != null)
            {
                sp.RemoveEmptyFields();
                if (sp.Fields.Count == 0)
                {
                    sp = null;
                }
            }

            return sp;
        }

        /// <summary>
        /// Obtain a record field by id
        /// </summary>
        /// <param name="id">Record id</param>
        /// <returns>Field with that id</returns>
        public RecordField GetFieldById(string id)
        {
            if (id == null || id.Length == 0)
            {
                return null;
            }
            foreach(RecordField rf in _fields)
            {
                if (rf.Id.Equals(id))
                {
                    return rf;
                }
            }
            return null;
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Private function to set the state of the record action
        /// and dispatch an observable event.
        /// </summary>
        /// <param name="action">Action setting</param>
        private void SetRecordAction(RecordAction action)
        {
            
            RecordAction oldAction = _recordAction;
            if (_recordStatus == RecordStatus.Conflict)
            {
	            _recordAction = action;
            }
            else if (_recordStatus == RecordStatus.Warning)
            {
	            _recordAction = action;
            }
            else if (_recordStatus == RecordStatus.OK && _recordType == RecordType.Delete 
                && _deleteConfirmation != null)
            {
	            _recordAction = action;
            }
            if (oldAction != _recordAction)
            {
                NotifyPropertyChanged("Action");
            }
            
        }

        /// <summary>
        /// Private function to notify any interested parties that a property has changed.
        /// </summary>
        /// <param name="info">Name of the changed property</param>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
               PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
        #region Conflict Methods
        /// <summary>
        /// If this record type is a conflict, then the
        /// user interface will allow the user to specify
        /// a resolution action.  This method is used to extract
        /// that action from the record and set it on the conflict
        /// object.
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        public bool ApplyConflictRecordAction()
        {
            bool resolved = false;
            if (this.Status == RecordStatus.Conflict)
            {
                Conflict.eConflictResolutionOptions action = RecordActionToConflictResolutionOption(this.Action);
                if( this.Conflict != null)
                {
                    resolved = this.Conflict.SetResolutionActionForApp1(action);
                    if( resolved)
                    {
                        resolved = this.Conflict.SetResolutionActionForApp2(action);
                    }
                }
            }
            return resolved;
        }
        #endregion


        #region RecordField definition
        /// <summary>
        /// Class represeting a single field in a SyncPreviewRecord object.
        /// </summary>
        public class RecordField
        {
            #region Fields
            private string _id;
            private bool _isConflicted;
            private bool _isModified;
            private bool _isSummary;
            private string _linkedId;
            private string _name;
            private string _value;

            private string _fieldType;
            private long _fieldFlags;
            #endregion

            #region Accessors
            public string Id
            {
                get
                {
                    return _id;
                }
                set
                {
                    _id = value;
                }
            }

            public bool IsConflicted
            {
                get
                {
                    return _isConflicted;
                }
                set
                {
                    _isConflicted = value;
                }
            }

            public bool IsModified
            {
                get
                {
                    return _isModified;
                }
                set
                {
                    _isModified = value;
                }
            }

            public bool IsSummary
            {
                get
                {
                    return _isSummary;
                }
                set
                {
                    _isSummary = value;
                }
            }

            public string LinkedId
            {
                get
                {
                    return _linkedId;
                }
                set
                {
                    _linkedId = value;
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }

            public string FieldType
            {
                get
                {
                    return _fieldType;
                }
                set
                {
                    _fieldType = value;
                }
            }

            public RecordField(string name)
            {
                _name = name;
            }

            public long FieldFlags
            {
                get
                {
                    return _fieldFlags;
                }
                set
                {
                    _fieldFlags = value;
                }
            }
            #endregion
            #region Constructors
            public RecordField()
            {
            }

            public RecordField(RecordField src)
            {
                _id = src._id;
                _isConflicted = src._isConflicted;
                _isModified = src._isModified;
                _isSummary = src._isSummary;
                _linkedId = src._linkedId;
                _name = src._name;
                _value = src._value;
                _fieldType = src._fieldType;
                _fieldFlags = src._fieldFlags;
            }
            #endregion
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Add all of the non-empty field values, separated by ", ". 
        /// </summary>
        /// <returns>The joined field values</returns>
        public override string ToString()
        {
            int count = _fields.Count;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < count; i++)
            {
                RecordField rf = _fields[i];
                // only add fields with data
                if (rf.Value.Length > 0)
                {
                    // add a comma if this is not the first 
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(rf.Value);
                }
            }
            return sb.ToString();
        }


        #endregion
    }
}
