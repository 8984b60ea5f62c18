/*
 * Accumulates the per-source results of an automatic sync into one combined SyncResult. Each call
 * to ProcessSyncResultTotals folds one source's result into the private aggregate, which
 * CustomSyncResult exposes and NothingSynced inspects. Reset discards the aggregate so a new run
 * starts empty. The aggregate is always labelled as an automatic sync over all sources, whatever
 * the incoming results say.
 */
using Torrora.Media.CommandRunner;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// Holds all the details of the result of an auto sync
    /// </summary>
    internal class AutoSyncResult
    {
        /// <summary>
        /// The running aggregate. Reset replaces it rather than clearing it, so a caller still
        /// holding an earlier CustomSyncResult reference keeps the old totals.
        /// </summary>
        private SyncResult _customSyncResult;
        internal SyncResult CustomSyncResult
        {
            get { return _customSyncResult; }
        }
        internal bool NothingSynced
        {
            // True when no source has a positive TotalSyncCount, including when no totals were
            // recorded at all; for example, totals of 0 for one source and 3 for another give
            // false.
            get
            {
                foreach (SyncTotals SyncTotals in _customSyncResult.SyncTotals.Values)
                {
                    if (SyncTotals.TotalSyncCount > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal AutoSyncResult()
        {
            _customSyncResult = new SyncResult();
        }

        /// <summary>
        /// This method stores details of the syncresults
        /// </summary>
        /// <param name="syncresult">syncresult object</param>
        protected internal void ProcessSyncResultTotals(SyncResult syncresult)
        {
            if (syncresult != null)
            {
                // Keyed by the reporting source, so a second result from the same source replaces
                // its earlier totals instead of adding to them.
                _customSyncResult.SyncTotals[syncresult.SyncMediaSource] = syncresult.SyncTotalsForCurrentMediaSource;

                // The error and untransferred file lists are appended only when the incoming
                // result reports at least one file not transferred.
                if (syncresult.FilesNotTransferred.Count > 0)
                {
                    foreach (Transport.SyncErrorFile syncErrorFile in syncresult.SyncErrorFiles)
                    {
                        _customSyncResult.SyncErrorFiles.Add(syncErrorFile);
                    }
                    foreach (Transport.UnTransferredFile unTransferredFile in syncresult.UnTransferredFiles)
                    {
                        _customSyncResult.UnTransferredFiles.Add(unTransferredFile);
                    }
                }

                // This flag is sticky: once any source reports an album art failure, later results
                // cannot clear it.
                if (syncresult.AlbumArtImportFailure)
                {
                    _customSyncResult.AlbumArtImportFailure = true;
                }

                // A Default status never overwrites the aggregate, so the last non-Default status
                // seen wins.
                if (syncresult.Status != SyncResultStatus.Default)
                {
                    _customSyncResult.Status = syncresult.Status;
                }

                _customSyncResult.SyncMode = SyncMode.AutoSync;
                _customSyncResult.SyncMediaSource = MediaSource.All;
            }
        }

        protected internal void Reset()
        {
            _customSyncResult = new SyncResult();
        }
    }
}
