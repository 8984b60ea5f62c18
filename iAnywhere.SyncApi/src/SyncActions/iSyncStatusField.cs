/*
 * Describes one field of a status record: name, ids, linked id, type, value, and summary, modified
 * and conflict flags.
 */
namespace iAnywhere.SyncApi.SyncActions
{
    public interface ISyncStatusField
    {
        string Name { get; }
        string FieldId { get; }
        string LinkedFieldId { get; }
        bool IsSummaryField { get; }
        bool IsModified { get; }
        bool IsConflicted { get; }
        string GetFieldValue();
        string FieldType { get; }
    }
}
