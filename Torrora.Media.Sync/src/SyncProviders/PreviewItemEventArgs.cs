using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Sync.SyncProviders
{
    public sealed class PreviewItemEventArgs : VetoRequestEventArgs
    {
        private readonly IMediaItem _proposedItem;
        private IFullPath _fullPathOnDestination;

        internal PreviewItemEventArgs(IMediaItem proposedItem)
        {
            Validate.ParamNotNull(proposedItem, "proposedItem");
            _proposedItem = proposedItem;
        }

        /// <summary>
        /// The path is kept only when vetoing, so FullPathOnDestination stays null for items that
        /// were not vetoed.
        /// </summary>
        internal void Veto(IFullPath fullPath)
        {
            Veto();
            _fullPathOnDestination = fullPath;
        }

        /// <summary>
        /// Gets asked-for item.
        /// </summary>
        internal IMediaItem ProposedItem
        {
            get { return _proposedItem; }
        }

        /// <summary>
        /// Gets the path, if known, to where the source item would be copied upon
        /// synchronization. The path could be a path to the original destination file on
        /// the original assignment behavior if the source item or an equivalent is
        /// already present or, if the source item is being freshly copied, the path could
        /// be a best-guess path and such a path depends on the source item's identity to
        /// some degree.
        /// </summary>
        public IFullPath FullPathOnDestination
        {
            get { return _fullPathOnDestination; }
        }
    }
}
