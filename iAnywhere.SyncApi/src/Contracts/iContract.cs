using System;
using NorriRix;

namespace iAnywhere.SyncApi.Contracts
{
#if SYNCAPI_OTHER_BUILD // these contract enums stand twice; the copy in Contracts/Contract.cs is built
    /// <summary>
    /// Zero values are the defaults: two-way sync, prompting on conflict, and default-to-other
    /// direction.
    /// </summary>
    public enum SyncType
    {
        TwoWaySync = 0,
        OneWaySyncIgnore,
        OneWaySyncOverwrite
    }

    public enum TwoWayConflictResolutionMethod
    {
        PromptUser = 0,
        OverwriteOther,
        OverwriteDefault,
        IgnoreRecord,
        CopyBoth
    }

    public enum OneWaySyncDirection
    {
        DefaultToOther = 0,
        OtherToDefault
    }

    /// <summary>
    /// Zero means a deletion on one side deletes the matching record on the other side.
    /// </summary>
    public enum SyncActionWhenSyncAppRecordDeleted
    {
        DeleteCorrespondingRecord = 0,
        LeaveCorrespondingRecord,
        Prompt
    }

    internal enum SyncMode
    {
        IncrementalSync = 0,
        FullSync,
        ForcedFullSync
    }
#endif

    /// <summary>
    /// Sync settings between the default and the other application for one data type.
    /// </summary>
    public interface IContract
    {
        int ContractId { get; }
        String DefaultSyncAppDisplayName { get; }
        int DefaultSyncAppId { get; }
        String OtherSyncAppDisplayName { get; }
        int OtherSyncAppId { get; }
        SyncAppType SyncAppType { get; }

        Boolean PhotoSyncSelected { get; set; }

        Boolean ApplyFiltersToDefaultSyncApp { get; set; }
        Boolean ApplyFiltersToOtherSyncApp { get; set; }
        
        /// <summary>
        /// Read-only; the engine decides whether the contract can sync, whatever Selected says.
        /// </summary>
        Boolean ValidForSync { get; }
        Boolean Selected { get; set; }

        SyncType SyncType { get; set; }
        TwoWayConflictResolutionMethod TwoWayConflictResolution { get; set; }
        SyncActionWhenSyncAppRecordDeleted SyncActionWhenDefaultSyncAppRecordDeleted { get; set; }
        SyncActionWhenSyncAppRecordDeleted SyncActionWhenOtherSyncAppRecordDeleted { get; set; }
        OneWaySyncDirection OneWaySyncDirection { get; set; }

        /// <summary>
        /// Setters change the settings in memory; Save keeps them, DiscardChanges and Refresh drop
        /// unsaved edits.
        /// </summary>
        Boolean Save();
        bool DiscardChanges();
        Boolean Refresh();
    }
}
