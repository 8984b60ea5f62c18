using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
    public enum CategoryType
    {
        CT_BACKUP,
        CT_MIGRATION
    };

    public enum CategoryState
    {
        CS_OK,
        CS_BBID_REQUIRED,
        CS_PERIMETER_HARDLOCKED,
        CS_KEYID_MISSED,
        CS_POLICY_DISALLOWED,
        /// <summary>
        /// Values from here start at 1000, so values stored or exchanged as numbers stay apart from
        /// the first group; a new member inserted above this one shifts nothing below it.
        /// </summary>
        CS_BBID_MISS_MATCHED = 1000,
        CS_KEYID_MISS_MATCHED,
        CS_NOT_ON_DEVICE,
        CS_NOT_VERSION_COMPATIBLE,
        CS_NOT_CONFIG_WORKSPACE,
        CS_UNKNOWN
    };

    public enum CategoryPerimeterType
    {
        CPT_PERSONAL,
        CPT_ENTERPRISE
    };

    /// <summary>
    /// This interface defines a collection of results from a migration category enumeration.
    /// </summary>
    public interface ICategoryResults : IEnumerable<ICategoryResult>
    {
        /// <summary>
        /// Lets callers check for failure without walking every result.
        /// </summary>
        bool HasErrors {get;}
    }

    public interface ICategoryResult
    {
        string Id { get; }
        string Name { get; }
        string Type { get; }
    }
        
}
