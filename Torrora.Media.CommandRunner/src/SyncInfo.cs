/*
 * Describes one sync request. The autofill and overflow flags, mode, item count and task group are
 * fixed at construction, while AlbumArtImportFailure, SyncManagedItemsOnSource and
 * RemoveOriginalItems can be set afterwards. Every constructor chains to the five-argument one.
 */
namespace Torrora.Media.CommandRunner
{
    public class SyncInfo
    {
        private readonly bool _autofill;
        private readonly bool _overflowAccepted;
        private readonly SyncMode _syncMode;
        private readonly int _syncItemCount;
        private readonly MultiSyncTaskGroup _multiSyncTaskGroup;

        /// <summary>
        /// Defaults to Individual mode, zero items and no task group.
        /// </summary>
        public SyncInfo(bool autofill, bool overflowAccepted)
            : this(autofill, overflowAccepted, SyncMode.Individual, 0, null)
        {
        }

        /// <summary>
        /// An individual sync that does not accept overflow (the media feature module's autofill task, CalneVio.Media).
        /// </summary>
        public SyncInfo(bool isAutofill)
            : this(isAutofill, false)
        {
        }
         
        /// <summary>
        /// Multi-device form: mode All, overflow not accepted and an item count of 0.
        /// </summary>
        public SyncInfo(bool autofill, MultiSyncTaskGroup multiSyncTaskGroup)
            : this(autofill, false, SyncMode.All, 0, multiSyncTaskGroup)
        {
        }

        /// <summary>
        /// AlbumArtImportFailure starts false, and the two other settable flags keep their default
        /// of false.
        /// </summary>
        public SyncInfo(bool autofill, bool overflowAccepted, SyncMode mode, int itemsToSync, MultiSyncTaskGroup taskGroup)
        {
            AlbumArtImportFailure = false;
            _autofill = autofill;
            _overflowAccepted = overflowAccepted;
            _syncMode = mode;
            _syncItemCount = itemsToSync;
            _multiSyncTaskGroup = taskGroup;
        }

        public MultiSyncTaskGroup MultiSyncTaskGroup
        {
            get { return _multiSyncTaskGroup; }
        }

        public SyncMode Mode
        {
            get { return _syncMode; }
        }

        public bool Autofill
        {
            get { return _autofill; }
        }

        public bool AlbumArtImportFailure { get; set; }

        public bool OverflowAccepted
        {
            get { return _overflowAccepted; }
        }

        public int SyncItemCount
        {
            get { return _syncItemCount; }
        }

        public bool SyncManagedItemsOnSource { get; set; }

        public bool RemoveOriginalItems { get; set; }
    }
}
