/*
 * Declares the kinds, states and perimeters of backup and restore categories, plus interfaces for
 * listing category results. Each enum begins with prefixed members and ends with alias names that
 * reuse the same numeric values. Because aliases share a value, ToString on that value can yield
 * only one of the names, and which one is not defined. Two aliases of the same value also cannot
 * both be case labels in one switch.
 */
using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
    public enum CategoryType
    {
        CT_BACKUP,
        CT_MIGRATION,
        // Names the callers use.
        DATABASE,
        SYSTEMDB,
        Legacy,
        BACKUP = CT_BACKUP,
        MIGRATION = CT_MIGRATION,
        Database = DATABASE,
        System = SYSTEMDB
    };

    public enum CategoryState
    {
        CS_OK,
        CS_BBID_REQUIRED,
        CS_PERIMETER_HARDLOCKED,
        CS_KEYID_MISSED,
        CS_POLICY_DISALLOWED,
        /// <summary>
        /// The jump to 1000 splits the states at 0 to 4 from the rest, and later members count on
        /// from here: CS_UNKNOWN is 1005, WorkspaceKeyIdMissMatched is 1006 and NOT_SET is 1013.
        /// </summary>
        CS_BBID_MISS_MATCHED = 1000,
        CS_KEYID_MISS_MATCHED,
        CS_NOT_ON_DEVICE,
        CS_NOT_VERSION_COMPATIBLE,
        CS_NOT_CONFIG_WORKSPACE,
        CS_UNKNOWN,
        // Names the callers use.
        WorkspaceKeyIdMissMatched,
        CATEGORY_WORKSPACE_NOT_LICENSED,
        InvalidHardkeyVersion,
        IncompatibleSystemCategory,
        NOT_ON_SOURCE,
        NO_SERVICES,
        INVALID,
        NOT_SET,
        Ok = CS_OK,
        Valid = CS_OK,
        VALID = CS_OK,
        Ready = CS_OK,
        CATEGORY_READY = CS_OK,
        Idle = CS_OK,
        /// <summary>
        /// SET shares 0 with CS_OK, Idle and Ready, while NOT_SET is 1013.
        /// </summary>
        SET = CS_OK,
        BbidRequired = CS_BBID_REQUIRED,
        CATEGORY_NOT_CONFIGURED = CS_BBID_REQUIRED,
        IncompatibleWorkspaceDeviceLocked = CS_PERIMETER_HARDLOCKED,
        EnterpriseKeyIdMissed = CS_KEYID_MISSED,
        NoKeysWork = CS_KEYID_MISSED,
        IncompatibleWorkspaceDeviceKeyMissing = CS_KEYID_MISSED,
        PolicyDisallowed = CS_POLICY_DISALLOWED,
        PolicyDisallowsRestore = CS_POLICY_DISALLOWED,
        CATEGORY_POLICY_DISALLOWED = CS_POLICY_DISALLOWED,
        CATEGORY_BBID_MISMATCH = CS_BBID_MISS_MATCHED,
        KeyMismatchPersonal = CS_BBID_MISS_MATCHED,
        EnterpriseKeyIdMissMatched = CS_KEYID_MISS_MATCHED,
        KeyMisMatchWork = CS_KEYID_MISS_MATCHED,
        CATEGORY_NOT_ON_DEVICE = CS_NOT_ON_DEVICE,
        NotConfiguredOnDevice = CS_NOT_ON_DEVICE,
        SETTINGS_WRONG_VERSION = CS_NOT_VERSION_COMPATIBLE,
        SettingsVerionMismatch = CS_NOT_VERSION_COMPATIBLE,
        CATEGORY_WORKSPACE_NOT_CONFIGURED = CS_NOT_CONFIG_WORKSPACE,
        WorkCategoryNotConfigured = CS_NOT_CONFIG_WORKSPACE,
        WorkspaceMissed = CS_NOT_CONFIG_WORKSPACE,
        Unknown = CS_UNKNOWN,
        /// <summary>
        /// This aliases a caller name rather than a CS_ member, so it resolves to 1006.
        /// </summary>
        CATEGORY_WORKSPACE_MISMATCH = WorkspaceKeyIdMissMatched
    };

    public enum CategoryPerimeterType
    {
        CPT_PERSONAL,
        CPT_ENTERPRISE,
        // Names the callers use.
        Personal = CPT_PERSONAL,
        Bbid = CPT_PERSONAL,
        Work = CPT_ENTERPRISE,
        Workspace = CPT_ENTERPRISE,
        WORKSPACE = CPT_ENTERPRISE
    };

    /// <summary>
    /// This interface defines a collection of results from a migration category enumeration.
    /// </summary>
    public interface ICategoryResults : IEnumerable<ICategoryResult>
    {
        bool HasErrors {get;}
    }

    public interface ICategoryResult
    {
        string Id { get; }
        string Name { get; }
        /// <summary>
        /// Type is a string, not CategoryType.
        /// </summary>
        string Type { get; }
    }
        
}
