/*
 * Turns the preview contracts of a begin-conflict event into a list of ConflictDescriptor objects,
 * one per conflict left for the user. For each contract it works out a sync direction, then pairs
 * each default-app record with the other-app record whose ID equals its LinkedID. Paired records
 * whose conflict offers DuplicateRemove are resolved on the spot and left out of the list.
 * Unpaired records from either side become one-sided descriptors. ReleaseReferences drops the
 * list, and ConflictDescriptors returns null after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.SyncActions;

namespace CalneVio.DataSync.PiSynchFacade
{
    // Class that encapsulates information about all conflicts generated during the synchronization.
    public class ConflictsDescriptor
    {

        /// <summary>
        /// Filled only by the constructor and set to null by ReleaseReferences.
        /// </summary>
        private List<ConflictDescriptor> _conflicts;

        /// <summary>
        /// Returns the field's own list instance, so callers see and share the same list.
        /// </summary>
        public List<ConflictDescriptor> ConflictDescriptors { get { return _conflicts; } }

        /// <summary>
        /// Passed unchanged to every ConflictDescriptor the constructor creates.
        /// </summary>
        private SynchEngine _engine;

        public bool valid;

        #region Constructor

        internal ConflictsDescriptor(BeginConflictEventArgs beginConflictEventArgs_, SynchEngine engine)
        {
            _engine = engine;

            _conflicts = new List<ConflictDescriptor>();

            // collect info about conflict in a list

            foreach (SyncPreviewContract contract in beginConflictEventArgs_.SyncPreviewContracts)
            {
                // Synchronize contracts stay two-way. For any other sync type, Restore maps to
                // FromGallaVia and every other one-way direction maps to ToGallaVia.
                SynchDirection direction = SynchDirection.TwoWay;
                if (contract.Contract.SyncType != SyncType.Synchronize)
                {
                    if (contract.Contract.OneWaySyncDirection == OneWaySyncDirection.Restore)
                    {
                        direction = SynchDirection.FromGallaVia;
                    }
                    else
                    {
                        direction = SynchDirection.ToGallaVia;
                    }
                }
                IList<SyncPreviewRecord> defaultAppRecords = contract.DefaultAppRecords;
                // A working copy, so matched records can be removed without touching the
                // contract's own collection; whatever is left after the first loop has no
                // default-app partner.
                List<SyncPreviewRecord> otherAppRecords = new List<SyncPreviewRecord>(contract.OtherAppRecords);

                foreach (SyncPreviewRecord record in defaultAppRecords)
                {
                    // Pairing uses a case-sensitive string.Compare of the candidate's ID against
                    // this record's LinkedID.
                    bool corresponding = otherAppRecords.Any(x => string.Compare(x.ID, record.LinkedID) == 0);
                    if (!corresponding)
                    {
                        // A record with no partner has only its own conflict to report, so the
                        // descriptor gets null for the other-app side.
                        Conflict conflict = record.Conflict;
                        if (conflict == null)
                        {
                            throw new Exception();
                        }
                        ConflictDescriptor conflictDescriptor = new ConflictDescriptor(
                            conflict, record, null, _engine, direction);
                        // add it to the collection
                        _conflicts.Add(conflictDescriptor);

                    }
                    else
                    {
                        // First takes the first match only; removing it keeps the trailing loop
                        // from reporting it again, while a second record with the same ID would
                        // stay and be reported alone.
                        SyncPreviewRecord desktopRecord = otherAppRecords.First(x => string.Compare(x.ID, record.LinkedID) == 0);
                        otherAppRecords.Remove(desktopRecord);

                        // The default-app record's conflict is preferred, and the partner's is
                        // used when the first is null.
                        Conflict conflict = record.Conflict;
                        if (conflict == null)
                        {
                            conflict = desktopRecord.Conflict;
                        }
                        if (conflict == null)
                        {
                            throw new Exception();
                        }

                        bool add = false;
                        List<Conflict.eConflictResolutionOptions> options;
                        // App1's options are checked first; only when they lack DuplicateRemove
                        // are app2's options fetched and checked at the condition below. For
                        // example, if app1 offers no DuplicateRemove but app2 does, the pair is
                        // still auto-resolved.
                        options = conflict.GetResolutionOptionsForApp1() as List<Conflict.eConflictResolutionOptions>;
                        if (!options.Contains(Conflict.eConflictResolutionOptions.DuplicateRemove))
                        {
                            options = conflict.GetResolutionOptionsForApp2() as List<Conflict.eConflictResolutionOptions>;
                        }
                        else
                        {
                            // duplicate conflict can't be removed by the user so we should auto-resolve it
                            add = true;
                        }
                        if (add || options.Contains(Conflict.eConflictResolutionOptions.DuplicateRemove))
                        {
                            // Both apps get DuplicateRemove, and both records are marked Duplicate
                            // with the action applied, so the pair never enters the list.
                            conflict.SetResolutionActionForApp1(Conflict.eConflictResolutionOptions.DuplicateRemove);
                            conflict.SetResolutionActionForApp2(Conflict.eConflictResolutionOptions.DuplicateRemove);
                            record.Action = SyncPreviewRecord.RecordAction.Duplicate;
                            record.ApplyConflictRecordAction();
                            desktopRecord.Action = SyncPreviewRecord.RecordAction.Duplicate;
                            desktopRecord.ApplyConflictRecordAction();
                        }
                        else
                        {
                           // Any other paired conflict is listed with both records so the user can
                           // choose.
                           ConflictDescriptor conflictDescriptor = new ConflictDescriptor(
                                conflict, record, desktopRecord, _engine, direction);
                            // add it to the collection
                            _conflicts.Add(conflictDescriptor);
                        }
                    }
                }

                // Other-app records that no default-app record linked to, each listed with a null
                // default-app side.
                foreach (var desktopRecord in otherAppRecords)
                {
                    Conflict conflict = desktopRecord.Conflict;
                    if (conflict == null)
                    {
                        throw new Exception();
                    }
                    ConflictDescriptor conflictDescriptor = new ConflictDescriptor(conflict, null, desktopRecord, _engine, direction);
                    // add it to the collection
                    _conflicts.Add(conflictDescriptor);
                }
            }
        }

        #endregion

        #region Public methods
        
        /// <summary>
        /// Release all references to the conflicts,  so the preview contracs can close cleanly 
        /// </summary>
        public void ReleaseReferences()
        {
            // Existing callers keep any descriptors they already hold; only this object stops
            // referencing them.
            _conflicts = null;
        }
        #endregion
    }
}
