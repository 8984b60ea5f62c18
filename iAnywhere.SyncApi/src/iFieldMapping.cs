/*
 * Edits the links between a contract's default-app fields and its other-app fields. Each link is
 * named by a default field id and an other field id, and carries its own order and separator
 * string. Load, Restore and Save methods bring the mapping in and out. A display mode loads record
 * values, which are walked with per-side First/Next moves.
 */
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface IFieldMapping
    {
        int ContractId { get; }
        int DefaultAppId { get; }
        int OtherAppId { get; }

        string DefaultTransAppDisplayName { get; }
        string OtherTransAppDisplayName { get; }

        int DefaultFieldCount { get; }
        int OtherFieldCount { get; }

        FieldList DefaultFieldsList { get; }
        FieldList OtherFieldsList { get; }

        /// <summary>
        /// Positions are looked up by list index, while most other calls take string field ids; the
        /// ...IndexForFieldId methods convert an id to an index.
        /// </summary>
        int GetDefaultFieldPosition(int index);
        int GetOtherFieldPosition(int index);

        bool FieldsAreLinked(string defaultFieldId, string otherFieldId);
        bool LinkIsValid(string defaultFieldId, string otherFieldId);

        int GetDefaultFieldLinkCount(string fieldId);
        int GetOtherFieldLinkCount(string fieldId);

        FieldList GetDefaultLinkedFieldsList(string fieldId);
        FieldList GetOtherLinkedFieldsList(string fieldId);

        int GetDefaultFieldIndexForFieldId(string fieldId);
        int GetOtherFieldIndexForFieldId(string fieldId);

        int GetLinkOrder(string defaultFieldId, string otherFieldId);
        bool SetLinkOrder(string defaultFieldId, string otherFieldId, int linkOrder);

        string GetFieldSeparator(string defaultFieldId, string otherFieldId);
        bool SetFieldSeparator(string defaultFieldId, string otherFieldId, string fieldSeparator);

        bool CreateLink(string defaultFieldId, string otherFieldId);
        bool RemoveLink(string defaultFieldId, string otherFieldId);
        bool RemoveAllLinks();

        bool LoadDefaultMapping();
        bool RestoreCurrentMapping();
        bool SaveMapping();

        bool ArrangeLinks();

        bool LoadFieldDataForDisplay();
        bool MoveFirstDefaultRecord();
        bool MoveFirstOtherRecord();
        bool MoveNextDefaultRecord();
        bool MoveNextOtherRecord();
        /// <summary>
        /// Values are read by field id, with no record argument, so they come from whichever record
        /// the last Move call on that side selected.
        /// </summary>
        string GetDefaultFieldValue(string fieldId);
        string GetOtherFieldValue(string fieldId);
    }
}
