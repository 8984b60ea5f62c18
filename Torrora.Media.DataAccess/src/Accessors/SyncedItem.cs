/*
 * Exposes a synced file's path, parent reference, sizes and signature as a view over one
 * SyncTransactionInfo, the same object AsInfo returns.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.DataAccess.Accessors {

    public class SyncedItem : ISyncedItem, IManagedItem {
        private IFullPath _path;
        private SyncTransactionInfo _info;
        private IMediaRef _parentId;

        public SyncedItem(IFullPath path, IMediaRef parentId, SyncTransactionInfo info) {
            // Only the info is required; path and parentId may be null, and ParentPath then
            // returns null.
            Validate.ParamNotNull(info, "info");
            _path = path;
            _parentId = parentId;
            _info = info;
        }

        public IFullPath FilePath {
            get { return _path; }
        }

        public IMediaRef ParentId {
            get { return _parentId; }
        }

        public IFullPath ParentPath {
            get { return _path == null ? null : _path.Parent; }
        }

        public long FileSize {
            get {
                return _info.FileSize;
            }
            // Setters write through to the shared info object, so the change is visible to anyone
            // holding AsInfo.
            set {
                _info.FileSize = value;
            }
        }

        public long CompressedSize {
            get {
                return _info.CompressedSize;
            }
            set {
                _info.CompressedSize = value;
            }
        }

        public string SourceSignature {
            get { return _info.SourceSignature; }
        }

        public SyncTransactionInfo AsInfo {
            get { return _info; }
        }

        /// <summary>
        /// A compressed size of zero or less counts as not compressed.
        /// </summary>
        public bool IsCompressed() {
            return _info.CompressedSize > 0;
        }
    }
}
