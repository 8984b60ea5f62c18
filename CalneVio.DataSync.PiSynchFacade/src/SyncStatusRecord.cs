/*
 * Wraps one synchronization preview record in a form ready for display and for choosing what
 * happens to it. The constructor turns each source field into a RecordField whose raw value is
 * rewritten as localized text by field type and flag bits, pairs it with the unmodified value
 * found by field id, joins the key fields into a summary string, and derives a status and default
 * action from the record's conflict, errors and warnings in that priority. Afterwards the Action
 * setter lets callers change the action only for some statuses, and two static converters
 * translate between RecordAction and the library's conflict resolution options.
 */
using System;
using System.Collections.Generic;

using iAnywhere.SyncApi.SyncActions;
using CalneVio.DataSync.PiSynchFacade.Resources;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Instances order by culture-sensitive comparison of their key-field summary (Item) through
    /// CompareTo, so a list of them sorts by the text shown for each record.
    /// </summary>
    public class SyncStatusRecord : IComparable
    {
        #region Field Definitions
        /// <summary>
        /// One field of the record as shown to the user: the current value and the value before
        /// modification, both converted by the same type and flag rules so they appear in the same
        /// form.
        /// </summary>
        public class RecordField
        {
            #region Properties
            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }
            public bool IsSummary
            {
                get { return _isSummary; }
                set { _isSummary = value; }
            }
            public bool IsHidden
            {
                get { return _isHidden; }
                set { _isHidden = value; }
            }
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
            public string Value
            {
                get { return _value; }
                // The setter trims, but the constructor writes the backing field directly, so
                // values taken from the source record keep any surrounding whitespace; assigning
                // null through this setter or UnmodifiedValue throws because Trim is called on it.
                set { _value = value.Trim(); }
            }
            public string UnmodifiedValue
            {
                get
                {
                    return _unmodifiedValue;
                }
                set
                {
                    _unmodifiedValue = value.Trim();
                }
            }
            /// <summary>
            /// Set only by the three-argument constructor; SyncStatusRecord passes true when an
            /// unmodified counterpart exists and its value differs from the current one.
            /// </summary>
            public bool Modified { get; set; }
            #endregion

            #region Constructors
            public RecordField(SyncPreviewRecord.RecordField recordField, string unmodifiedValue, bool modified)
                : this(recordField, unmodifiedValue)
            {
                Modified = modified;
            }

            public RecordField(SyncPreviewRecord.RecordField recordField, string unmodifiedValue)
            {
                _name = recordField.Name;
                _value = recordField.Value;

                _unmodifiedValue = unmodifiedValue;
                // Computed from the raw unmodified value before any conversion, so an empty
                // original stays empty instead of being converted; for example an empty original
                // of a Boolean field does not become the localized false text.
                bool hasOriginalValue = (!String.IsNullOrEmpty(_unmodifiedValue));

                _id = recordField.Id;
                _isSummary = recordField.IsSummary;
                
                // Flags are tested against these masks bit by bit, and a mask matches only when
                // every one of its bits is set in the flags, not just some of them.
                const long MASK_PRIVATE = 0x08000000;
               
                // The three masks overlap (211, 204 and 102), so the checking order decides the
                // result: flags of 255 contain all three, and the completion branch wins because
                // it is tested first.
                const long MASK_COMPLETION = 1 + 2 + 16 + 64 + 128;
                const long MASK_PRIORITY = 4 + 8 + 64 + 128;
                const long MASK_BUSY_STATUS = 2 + 4 + 32 + 64;

                long fieldFlags = recordField.FieldFlags;

                // Any flags value with the 0x08000000 bit set makes IsHidden true, whatever its
                // other bits are.
                _isHidden = ((fieldFlags & MASK_PRIVATE) == MASK_PRIVATE);

                // A field type matching none of these names, or an Integer field matching none of
                // the three masks, keeps both values exactly as they came from the source record.
                if (recordField.FieldType.CompareTo("Date") == 0 ||
                    recordField.FieldType.CompareTo("Time") == 0 ||
                    recordField.FieldType.CompareTo("DateTime") == 0)
                {
                    // Date and time text passes through unchanged except for the empty and
                    // "Invalid DateTime" cases, which become empty strings.
                    _value = GetDateTimeValueString(recordField.Value);
                    if (hasOriginalValue)
                    {
                        _unmodifiedValue = GetDateTimeValueString(_unmodifiedValue);
                    }
                }
                else if (recordField.FieldType.CompareTo("Boolean") == 0)
                {
                    // Get boolean field value
                    if (recordField.Value.CompareTo("TRUE") == 0)
                    {
                        _value = Language.BooleanFieldValue_True;
                    }
                    else
                    {
                        // Any value other than "TRUE", such as "FALSE" or an unexpected string, is
                        // shown as the localized false text.
                        _value = Language.BooleanFieldValue_False;
                    }

                    // Get original boolean field value
                    if (hasOriginalValue)
                    {
                        if (_unmodifiedValue.CompareTo("TRUE") == 0)
                        {
                            _unmodifiedValue = Language.BooleanFieldValue_True;
                        }
                        else
                        {
                            _unmodifiedValue = Language.BooleanFieldValue_False;
                        }
                    }
                }
                else if (recordField.FieldType.CompareTo("Integer") == 0)
                {
                    // Get string value for integer fields representing task completion status, task priority or calendar busy status
                    if ((fieldFlags & MASK_COMPLETION) == MASK_COMPLETION) // Get completion status value
                    {
                        // Example: flags containing all of 211 and a value of "4" give the
                        // localized completed text; unparseable text gives an empty string, so
                        // these fields never show their raw number.
                        _value = GetCompletionValueString(recordField.Value);
                        if (hasOriginalValue)
                        {
                            _unmodifiedValue = GetCompletionValueString(_unmodifiedValue);
                        }
                    }
                    else if ((fieldFlags & MASK_PRIORITY) == MASK_PRIORITY) // Get priority value
                    {
                        _value = GetPriorityValueString(recordField.Value);
                        if (hasOriginalValue)
                        {
                            _unmodifiedValue = GetPriorityValueString(_unmodifiedValue);
                        }
                    }
                    else if ((fieldFlags & MASK_BUSY_STATUS) == MASK_BUSY_STATUS) // Get busy status value
                    {
                        _value = GetBusyStatusValueString(recordField.Value);
                        if (hasOriginalValue)
                        {
                            _unmodifiedValue = GetBusyStatusValueString(_unmodifiedValue);
                        }
                    }
                }
            }

            #region Private Members

            private string _id;
            private bool _isSummary;
            private bool _isHidden;
            private string _name;
            private string _value;
            /// <summary>
            /// Empty when no unmodified counterpart was found, which the constructor treats as
            /// having no original value.
            /// </summary>
            private string _unmodifiedValue;
            #endregion
            #endregion
        }
        #endregion

        #region Constructors
        /// <summary>
        /// record.Fields and the key-field record's Fields are iterated without null checks, so
        /// both must be present; the unmodified record may be null or have no Fields.
        /// </summary>
        public SyncStatusRecord(SyncPreviewRecord record, RecordLocation location)
        {
            // Stored in a public field and derived only from the sync application type of the
            // record's contract.
            piCategory = PiCategoryHelper.GetPiCategory(record.SyncPreviewContract.Contract.SyncAppType);

            _location = location;

            // Extract record fields into array of strings
            SyncPreviewRecord modifiedRec = record.GetModifiedFieldRecord();
            SyncPreviewRecord unmodifiedRec = record.GetUnmodifiedFieldRecord();
            SyncPreviewRecord keyRec = record.GetKeyFieldRecord();

            // Retrieve the record fields
            switch (record.Type)
            {
                case SyncPreviewRecord.RecordType.Add:
                    _recordType = RecordPendingAction.Add;
                    break;
                case SyncPreviewRecord.RecordType.Delete:
                    _recordType = RecordPendingAction.Delete;
                    break;
                case SyncPreviewRecord.RecordType.Modify:
                    _recordType = RecordPendingAction.Modify;
                    break;
                case SyncPreviewRecord.RecordType.Unknown:
                    _recordType = RecordPendingAction.Unknown;
                    break;
                // Any RecordType value beyond the four listed makes construction fail with
                // NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
            _recordID = record.ID;
            _linkedRecordID = record.LinkedID;

            //
            // Get the RecordDataSummary field value
            //
            string recordDataSummary = String.Empty;
            // Each source field is matched to the unmodified record's field with the same Id,
            // taking the first match; a field with no match gets an empty original value and
            // Modified false.
            foreach (SyncPreviewRecord.RecordField field in record.Fields)
            {
                SyncPreviewRecord.RecordField unmodifiedField = null;
                if (null != unmodifiedRec && null != unmodifiedRec.Fields)
                {
                    unmodifiedField = unmodifiedRec.Fields.Find(delegate(SyncPreviewRecord.RecordField x) { return x.Id.CompareTo(field.Id) == 0; });
                }

                // Example: current "Room 4" and original "Room 5" give Modified true; identical
                // values or no original give false.
                RecordField recField = new RecordField(field, unmodifiedField == null ? String.Empty : unmodifiedField.Value,
                    ((unmodifiedField != null) && (field.Value.CompareTo(unmodifiedField.Value) != 0)));
                _fields.Add(recField);
            }
            // Key fields build the summary shown in Item: empty values and the "-empty-" and
            // "-null-" markers are skipped, and the remaining values are combined through the
            // Language.Csv format in key-field order.
            foreach (SyncPreviewRecord.RecordField field in keyRec.Fields)
            {
                string fieldValue = field.Value;
                if ((fieldValue.Length > 0) && !fieldValue.Equals("-empty-") && (!fieldValue.Equals("-null-")))
                {
                    if (recordDataSummary.Length > 0)
                    {
                        // Example: key values "A", "-null-", "B" skip the marker, start the
                        // summary as "A", then format "A" and "B" as the two arguments of
                        // Language.Csv.
                        recordDataSummary = String.Format(Language.Csv, recordDataSummary, fieldValue);
                    }
                    else
                    {
                        recordDataSummary = fieldValue;
                    }
                }
            }
            _recordDataSummary = recordDataSummary;

            _errors = record.Errors;
            _warnings = record.Warnings;
            _conflict = record.Conflict;

            // Precedence is conflict, then errors, then warnings; the tests are for null only, so
            // an empty but non-null error list still gives Error status and DoNotSync while
            // HasErrors reports false.
            if (_conflict != null)
            {
                _recordStatus = RecordStatus.Conflict;
                // The default action for a conflict is the conflict's resolution for the first
                // application, translated through ConflictResolutionOptionToRecordAction.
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
                bool warningAction = true;
                // A single warning with E_WARN_SKIP is enough to default the record to DoNotSync;
                // warnings without it still default to Sync.
                foreach (ErrorWarning warning in _warnings)
                {
                    if (warning.Action == ErrorWarning.EWAction.E_WARN_SKIP)
                    {
                        warningAction = false;
                        break;
                    }
                }
                _recordAction = warningAction ? RecordAction.Sync : RecordAction.DoNotSync;
            }
            else
            {
                _recordStatus = RecordStatus.OK;
                _recordAction = RecordAction.Sync;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Maps each of the eight listed resolution options to its RecordAction, and any other
        /// option to Sync; with RecordActionToConflictResolutionOption the mapping is inverse for
        /// those eight pairs.
        /// </summary>
        public static SyncStatusRecord.RecordAction ConflictResolutionOptionToRecordAction(Conflict.eConflictResolutionOptions option)
        {
            switch (option)
            {
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_NOSYNC:
                    return RecordAction.DoNotSync;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_COPY:
                    return RecordAction.CopyBoth;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_ADD_APP1:
                    return RecordAction.AddToDefault;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_ADD_APP2:
                    return RecordAction.AddToOther;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_DEL_APP1:
                    return RecordAction.RemoveFromDefault;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_DEL_APP2:
                    return RecordAction.RemoveFromOther;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_OVERWRITE_APP1:
                    return RecordAction.OverWriteDefault;
                case Conflict.eConflictResolutionOptions.E_CONFLICT_RES_OVERWRITE_APP2:
                    return RecordAction.OverWriteOther;
                default:
                    break;
            }

            return RecordAction.Sync;
        }

        /// <summary>
        /// Reverse of the mapping above; any action without a case, which includes Sync, returns
        /// the option whose numeric value is 0.
        /// </summary>
        public static iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions RecordActionToConflictResolutionOption(SyncStatusRecord.RecordAction action)
        {
            switch (action)
            {
                case SyncStatusRecord.RecordAction.DoNotSync:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_NOSYNC;
                case SyncStatusRecord.RecordAction.CopyBoth:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_COPY;
                case SyncStatusRecord.RecordAction.AddToDefault:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_ADD_APP1;
                case SyncStatusRecord.RecordAction.AddToOther:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_ADD_APP2;
                case SyncStatusRecord.RecordAction.RemoveFromDefault:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_DEL_APP1;
                case SyncStatusRecord.RecordAction.RemoveFromOther:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_DEL_APP2;
                case SyncStatusRecord.RecordAction.OverWriteDefault:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_OVERWRITE_APP1;
                case SyncStatusRecord.RecordAction.OverWriteOther:
                    return iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions.E_CONFLICT_RES_OVERWRITE_APP2;
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Only "Invalid DateTime" and empty text are changed, both to an empty string; any other
        /// text is returned as it is.
        /// </summary>
        private static string GetDateTimeValueString(string dateTimeValue)
        {
            string value = dateTimeValue;
            if (dateTimeValue.CompareTo("Invalid DateTime") == 0)
            {
                value = String.Empty;
            }
            else if (dateTimeValue.CompareTo("") == 0)
            {
                value = String.Empty;
            }
            return value;
        }

        /// <summary>
        /// Parses the text as Int32 and maps 0, 2, 4, 6 and 8 to localized completion states; for
        /// example "4" gives the completed text, while "3", other numbers and unparseable text give
        /// an empty string.
        /// </summary>
        private static string GetCompletionValueString(string completionValue)
        {
            int completionValueInt;
            string returnString = String.Empty;
            if (Int32.TryParse(completionValue, out completionValueInt))
            {
                switch (completionValueInt)
                {
                    case 0:
                        returnString = Language.CompletionStatus_NotStarted;
                        break;
                    case 2:
                        returnString = Language.CompletionStatusFieldValue_Started;
                        break;
                    case 4:
                        returnString = Language.CompletionStatus_Completed;
                        break;
                    case 6:
                        returnString = Language.CompletionStatus_Waiting;
                        break;
                    case 8:
                        returnString = Language.CompletionStatus_Deferred;
                        break;
                    default:
                        returnString = String.Empty;
                        break;
                }
            }

            return returnString;
        }

        /// <summary>
        /// Same pattern for priority: 0, 1 and 2 map to low, normal and high text; any other number
        /// or unparseable text gives an empty string.
        /// </summary>
        private static string GetPriorityValueString(string priorityValue)
        {
            int priorityValueInt;
            string returnString = String.Empty;
            if (Int32.TryParse(priorityValue, out priorityValueInt))
            {
                switch (priorityValueInt)
                {
                    case 0:
                        returnString = Language.TaskPriorityFieldValue_Low;
                        break;
                    case 1:
                        returnString = Language.TaskPriorityFieldValue_Normal;
                        break;
                    case 2:
                        returnString = Language.TaskPriorityFieldValue_High;
                        break;
                    default:
                        returnString = String.Empty;
                        break;
                }
            }

            return returnString;
        }

        /// <summary>
        /// Maps 0 through 3 to free, tentative, busy and out-of-office text; other numbers and
        /// unparseable text leave the result empty.
        /// </summary>
        private static string GetBusyStatusValueString(string busyStatusValue)
        {
            int busyStatusValueInt;
            string returnString = String.Empty;
            if (Int32.TryParse(busyStatusValue, out busyStatusValueInt))
            {
                switch (busyStatusValueInt)
                {
                    case 0:
                        returnString = Language.BusyStatusFieldValue_Free;
                        break;
                    case 1:
                        returnString = Language.BusyStatusFieldValue_Tentative;
                        break;
                    case 2:
                        returnString = Language.BusyStatusFieldValue_Busy;
                        break;
                    case 3:
                        returnString = Language.BusyStatusFieldValue_OutOfOffice;
                        break;
                    default:
                        break;
                }
            }
            return returnString;
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Default and Other correspond to the first and second application of the conflict
        /// resolution options, as the two converters map them.
        /// </summary>
        public enum RecordAction
        {
            Sync,
            DoNotSync,
            CopyBoth,
            AddToDefault,
            AddToOther,
            RemoveFromDefault,
            RemoveFromOther,
            OverWriteDefault,
            OverWriteOther
        }

        /// <summary>
        /// The constructor assigns these with Conflict taking precedence over Error, Error over
        /// Warning and Warning over OK.
        /// </summary>
        public enum RecordStatus
        {
            OK,
            Warning,
            Error,
            Conflict
        }

        /// <summary>
        /// Filled one to one from SyncPreviewRecord.RecordType by the constructor switch.
        /// </summary>
        public enum RecordPendingAction
        {
            Unknown,
            Add,
            Modify,
            Delete
        }

        public enum RecordLocation
        {
            Device,
            Desktop
        }

        public Conflict Conflict { get { return _conflict; } }

        public List<ErrorWarning> Errors { get { return _errors; } }

        public List<ErrorWarning> Warnings { get { return _warnings; } }

        public bool HasConflict { get { return _conflict != null; } }

        /// <summary>
        /// HasErrors and HasWarnings require a non-empty list, unlike the constructor, which tests
        /// only for null when choosing the status.
        /// </summary>
        public bool HasErrors { get { return _errors != null && _errors.Count > 0; } }

        public bool HasWarnings { get { return _warnings != null && _warnings.Count > 0; } }

        public RecordAction Action
        {
            get
            {
                return _recordAction;
            }
            set
            {
                // Setting Action goes through SetRecordAction, so the assignment can be ignored
                // and reading Action back may still return the previous value.
                SetRecordAction(value);
            }
        }

        public RecordPendingAction PendingAction { get { return _recordType; } }

        public string ID { get { return _recordID; } }

        public string LinkedID { get { return _linkedRecordID; } }

        /// <summary>
        /// Never null after construction, since the summary starts as an empty string and only
        /// grows.
        /// </summary>
        public string Item { get { return _recordDataSummary; } }

        public RecordStatus Status { get { return _recordStatus; } }

        public List<RecordField> Fields { get { return _fields; } }

        public RecordLocation Location
        {
            get
            {
                return _location;
            }
            set
            {
                // Location can change after construction without affecting status or action.
                _location = value;
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Filled once by the constructor in the order of the source record's fields and returned
        /// as is by Fields, so callers that change the returned list change this record.
        /// </summary>
        private List<RecordField> _fields = new List<RecordField>();

        /// <summary>
        /// Contains the resulting action that will be executed when synchronization begins.
        /// </summary>
        private RecordAction _recordAction;

        /// <summary>
        /// Contains the type of operation that will be performed on a record when synchronization begins.
        /// </summary>
        private RecordPendingAction _recordType;

        /// <summary>
        /// Contains a string with the id of record.
        /// </summary>
        private string _recordID;
        /// <summary>
        /// Taken from record.LinkedID during construction and never changed afterwards.
        /// </summary>
        private string _linkedRecordID;
        /// <summary>
        /// Key-field summary built by the constructor, returned by Item and used by CompareTo for
        /// ordering.
        /// </summary>
        private string _recordDataSummary;

        /// <summary>
        /// Contains the "severity" of the record.
        /// </summary>
        private RecordStatus _recordStatus;

        /// <summary>
        /// Conflict State
        /// </summary>
        private Conflict _conflict;

        /// <summary>
        /// Contains a list of errors of this record.
        /// </summary>
        private List<ErrorWarning> _errors;
        /// <summary>
        /// Contains a list of warnings of this record.
        /// </summary>
        private List<ErrorWarning> _warnings;
        /// <summary>
        /// Public and writable by any caller; the constructor sets it from the contract's sync
        /// application type.
        /// </summary>
        public PiCategory piCategory;

        /// <summary>
        /// Indicates if this is a Desktop or Device record status.
        /// </summary>
        private RecordLocation _location;

        /// <summary>
        /// The action changes only for Conflict and Warning records and for OK records pending
        /// Delete; Error records keep DoNotSync and other OK records keep Sync, with no exception
        /// or signal when the value is ignored.
        /// </summary>
        private void SetRecordAction(RecordAction action)
        {
            if (_recordStatus == RecordStatus.Conflict)
            {
                _recordAction = action;
            }
            else if (_recordStatus == RecordStatus.Warning)
            {
                _recordAction = action;
            }
            else if (_recordStatus == RecordStatus.OK && _recordType == RecordPendingAction.Delete)
            {
                _recordAction = action;
            }

        }        


        /// <summary>
        /// Gets a specific RecordField by ID
        /// </summary>
        /// <param name="id">The field id</param>
        /// <returns>The matching field, or null if the id is not found</returns>
        public RecordField GetFieldById(string id)
        {
            // A null or empty id returns null without scanning the fields.
            if (id == null || id.Length == 0)
            {
                return null;
            }
           
            // Linear scan returning the first field whose Id equals id exactly and
            // case-sensitively, so with duplicate ids later fields are never returned.
            foreach (RecordField recFld in _fields)
            {
                if (recFld.Id.Equals(id))
                {
                    return recFld;
                }
            }

            return null;
        }

        /// <summary>
        /// An argument that is null or not a SyncStatusRecord is treated as an empty summary, so it
        /// sorts before any record with a non-empty Item and equal to one with an empty Item.
        /// </summary>
        public int CompareTo(object obj)
        {
            SyncStatusRecord rec = obj as SyncStatusRecord;
            if (rec == null)
            {
                return string.Compare(this.Item, string.Empty);
            }
            else
            {
                return string.Compare(this.Item, rec.Item);
            }
        }
        #endregion
    }
}
