/*
 * Reports sync results per status item, where index selects the item and appIndex one of its
 * applications, with counts of new, modified, deleted, conflicted and confirmed-delete records. A
 * MoveToFirst or GoTo call selects a record set and a record. The parameterless getters and the
 * First/Next name, id and summary pairs take no index, so they act on whatever the last Move or
 * GoTo call left current.
 */
using System;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface ISyncStatus
    {
        int ProfileId { get; }
        int StatusItemCount { get; }

        String GetAppName(int index, int appIndex);
        int GetNewCount(int index, int appIndex);
        int GetModifiedCount(int index, int appIndex);
        int GetDeletedCount(int index, int appIndex);
        int GetConflictCount(int index, int appIndex);
        int GetConfirmedDeleteCount(int index, int appIndex);
        int GetContractId(int index);
        int GetAppIdId(int index, int appIndex);
        bool HasRecordInfo();
        bool MoveToFirstNewRecord(int index, int appIndex);
        bool MoveToFirstModRecord(int index, int appIndex);
        bool MoveToFirstDelRecord(int index, int appIndex);
        bool MoveToFirstActionDbRecord(int index, int appIndex);
        bool MoveToFirstMergeConflictDbRecord(int index, int appIndex);
        bool MoveToNextRecord();
        bool MoveToFirstDiffDbRecord(int index, int appIndex);
        /// <summary>
        /// Diff records step forward with their own Next method rather than with MoveToNextRecord.
        /// </summary>
        bool MoveToNexttDiffDbRecord();
        bool GoToNewRecord(int index, int appIndex, String recordId);
        bool GoToModRecord(int index, int appIndex, String recordId);
        bool GoToDelRecord(int index, int appIndex, String recordId);
        bool GoToActionDbRecord(int index, int appIndex, String recordId);
        bool GoToMergeConflictDbRecord(int index, int appIndex, String recordId);
        bool GoToDiffDbRecord(int index, int appIndex, String recordId);
        String GetRecordId();
        String GetLinkedRecordId();
        int GetFieldCount();
        String GetFirstFieldName();
        String GetNextFieldName();
        String GetFirstFieldId();
        String GetNextFieldId();
        String GetFirstSummaryFieldName();
        String GetNextSummaryFieldName();
        String GetFirstSummaryFieldId();
        String GetNextSummaryFieldId();
        String GetFieldValue(String fieldId);
        bool IsRecordMarkedForMerge();
        bool IsRecordModified();
        bool IsRecordNew();
        bool IsRecordDeleted();
        bool IsRecordUnchanged();
        SyncStatus.FieldMergeResolutionAction GetFieldResolutionAction(String fieldId);
        /// <summary>
        /// Merge resolution is set per field id on the current record, and the Boolean result is
        /// the only success signal.
        /// </summary>
        bool SetFieldResolutionAction(String fieldId, SyncStatus.FieldMergeResolutionAction fieldResolutionAction);
        SyncStatusField GetFirstField();
        SyncStatusField GetNextField();
        /// <summary>
        /// This read-only flag takes no index, so it describes the status object as a whole.
        /// </summary>
        bool ContainsEarlyConflictInformation { get; }
    }
}
