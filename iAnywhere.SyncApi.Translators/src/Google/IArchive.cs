/*
 * Declares operations for reading and writing an archive's records through string field IDs. Field
 * descriptions, records, errors, warnings and data sources are each walked with paired first/next
 * methods. Typed getters and setters report success as bool and pass data through out parameters.
 * Further groups cover recurrence exceptions and credentials. IGoogleTrans exposes only
 * CreateArchive, which GoogleTrans implements by mapping 1 to a contact archive, 2 to a calendar
 * archive and any other number, or any thrown exception, to null.
 */
using System;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// Interface to Contact/Calendar archives
    /// </summary>
    public interface IArchive
    {
        //
        // Contact and Calendar specific methods
        //
        bool GetFirstFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder);
        bool GetNextFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder);
        int GetRecordCount();
        bool MoveFirstRecord();
        bool MoveNextRecord();
        bool GoToRecord(string strRecordID);
        bool GoToExceptionRecord(string strRecordID);

        string GetRecordID();
        string GetModifiedInfo();
        bool StartAddNewRecord();
        bool StartEditRecord(string strRecordID);
        bool SetStringField(string strFieldID, string strFieldData);
        bool SetDateField(string strFieldID, DateTime dtFieldData);
        /// <summary>
        /// The date and time setters share the DateTime parameter type, so at a call site only the
        /// method chosen tells them apart.
        /// </summary>
        bool SetTimeField(string strFieldID, DateTime dtFieldData);
        bool SetNumericField(string strFieldID, int nFieldData);
        bool SetBoolField(string strFieldID, bool bFieldData);
        bool GetStringField(string strFieldID, out string strFieldData);
        bool GetDateField(string strFieldID, out DateTime dtFieldData);
        bool GetTimeField(string strFieldID, out DateTime dtFieldData);
        bool GetNumericField(string strFieldID, out int nFieldData);
        bool GetBoolField(string strFieldID, out bool bFieldData);

        /// <summary>
        /// Because strRecordID is passed by ref, the callee can write a different ID back into the
        /// caller's variable.
        /// </summary>
        bool UpdateRecord(ref string strRecordID, out string strModifiedInfo, bool bPreSavingBaseRecord);
        bool DeleteRecord(string strRecordID);
        bool DeleteAllRecords();
        int BatchDeleteAllRecords(int nBatchSize);

        int BeginBatchDeleteAllRecords();

        void ClearNotificationErrorsAndWarnings();
        string GetFirstErrorString();
        string GetNextErrorString();
        string GetFirstWarningString();
        string GetNextWarningString();
        bool SaveSettings(string strSelection, string strSubSelection);

        // Recurrence exceptions
        bool GetRecurrenceString(out string strRecurrence);
        bool SetRecurrenceString(string strRecurrence);
        int GetExceptionRecordCount();
        /// <summary>
        /// These outputs are ref rather than out, so the caller must assign all three variables
        /// before calling.
        /// </summary>
        bool GetExceptionRecordInfo(int nIndex, ref string sDate, ref string sExceptionRecId, ref bool bIsDeleted);
        bool BeginAddRecurringException();
        bool AddRecurringRecordException(DateTime dtExceptionDateOrig, DateTime dtExceptionDateNew, bool bDeletedException);
        bool EndAddRecurringRecordException();

        // Multi-source
        int GetFirstDataSource(out string displayName, out string id, out bool bIsLeafNode);
        int GetNextDataSource(out string displayName, out string id, out bool bIsLeafNode);
        int SelectDataSource(string id);

        //Port Authentication
        int SetCredentials(string userName, string password);
        int GetMaxDescriptionLength();
    }

    /// <summary>
    /// The fixed GUID gives the interface a stable identity for COM.
    /// </summary>
    [Guid("5A330C09-D2F3-4e04-A885-53FF1EE1646E")]
    public interface IGoogleTrans
    {
        /// <summary>
        /// Callers must check for null, since GoogleTrans returns null for an unknown type number
        /// or when construction throws.
        /// </summary>
        GoogleBaseArchive CreateArchive(int nArchiveType);
    }
}
