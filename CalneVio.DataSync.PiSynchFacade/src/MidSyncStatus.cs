/*
 * Builds a preview summary once, in the constructor, from the engine's begin-preview event. Each
 * contract's records are wrapped as SyncStatusRecords, tagged by side and grouped by category.
 * Count tallies each record into the six added, modified and deleted counters as it is added, so
 * the counters come from exactly the records in Summary.
 */
using System.Collections.Generic;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.SyncActions;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// What a sync is about to do, from the engine's preview: the pending records of each category
    /// (device records first, then desktop records) and the counts of records added, modified and
    /// deleted on each side.
    /// </summary>
    public class MidSyncStatus
    {
        /// <summary>
        /// Only categories with at least one pending record get a key, and within one contract the
        /// device records come before the desktop records.
        /// </summary>
        public Dictionary<PiCategory, List<SyncStatusRecord>> Summary { get; private set; }

        public int AddedInDevice { get; private set; }
        public int ModifiedInDevice { get; private set; }
        public int DeletedInDevice { get; private set; }
        public int AddedInDesktop { get; private set; }
        public int ModifiedInDesktop { get; private set; }
        public int DeletedInDesktop { get; private set; }

        internal MidSyncStatus(BeginPreviewEventArgs beginPreviewEventArgs, SynchEngine engine)
        {
            Summary = new Dictionary<PiCategory, List<SyncStatusRecord>>();
            foreach (SyncPreviewContract contract in beginPreviewEventArgs.SyncPreviewContracts)
            {
                PiCategory category = PiCategoryHelper.GetPiCategory(contract.Contract.SyncAppType);
                List<SyncStatusRecord> records = new List<SyncStatusRecord>();
                // DefaultAppRecords become the device side and OtherAppRecords the desktop side,
                // by the locations assigned here.
                foreach (SyncPreviewRecord record in contract.DefaultAppRecords)
                {
                    records.Add(Count(new SyncStatusRecord(record, SyncStatusRecord.RecordLocation.Device)));
                }
                foreach (SyncPreviewRecord record in contract.OtherAppRecords)
                {
                    records.Add(Count(new SyncStatusRecord(record, SyncStatusRecord.RecordLocation.Desktop)));
                }
                if (records.Count > 0)
                {
                    List<SyncStatusRecord> categoryRecords;
                    // When two contracts map to one category they share a list, and the later
                    // contract's records are appended to it.
                    if (Summary.TryGetValue(category, out categoryRecords))
                        categoryRecords.AddRange(records);
                    else
                        Summary.Add(category, records);
                }
            }
        }

        private SyncStatusRecord Count(SyncStatusRecord record)
        {
            bool device = record.Location == SyncStatusRecord.RecordLocation.Device;
            // Actions other than Add, Modify or Delete leave every counter unchanged. For example,
            // two device adds and one desktop delete give AddedInDevice 2 and DeletedInDesktop 1,
            // with all other counters at 0.
            switch (record.PendingAction)
            {
                case SyncStatusRecord.RecordPendingAction.Add:
                    if (device) AddedInDevice++; else AddedInDesktop++;
                    break;
                case SyncStatusRecord.RecordPendingAction.Modify:
                    if (device) ModifiedInDevice++; else ModifiedInDesktop++;
                    break;
                case SyncStatusRecord.RecordPendingAction.Delete:
                    if (device) DeletedInDevice++; else DeletedInDesktop++;
                    break;
            }
            // Returns the same record, so the caller can count it and add it to the list in one
            // expression.
            return record;
        }
    }
}
