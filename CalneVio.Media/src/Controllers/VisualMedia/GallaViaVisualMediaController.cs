/*
 * Lets a user drop or restore syncing of visual media between a device and the desktop, through
 * the sync engine registered for that pair of nodes. The constructor looks that engine up once.
 * Each media item's sync relationship view model is built from it, and RemoveSyncRelationship is
 * handed to that view model as its callback. When the callback fires, the item is resolved in the
 * library and expanded into the set of items to change, either from the list hierarchy or from the
 * current selection. The whole set is then sent to the engine in a single SetUserBlacklisting
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.VisualMedia;
using Torrora.Media;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.Controllers.VisualMedia
{
    internal class GallaViaVisualMediaController : VisualMediaController
    {
        #region Data Members

        /// <summary>
        /// Sync engine for the device–desktop pair. It is resolved once in the constructor and
        /// reused for every lookup and blacklisting update.
        /// </summary>
        private readonly ISyncEngine _syncEngine;
        private readonly INode _deviceNode;

        #endregion

        #region Construction

        public GallaViaVisualMediaController(VisualMediaViewModel viewModel, INode deviceNode,
                                               DefaultThumbHelperBase defaultThumbHelper)
            : base(viewModel, deviceNode, defaultThumbHelper)
        {
            INode desktopNode = Api.NodeRegistry.Desktop;
            _deviceNode = deviceNode;
            _syncEngine = Api.SyncEngineRegistry.GetSyncEngine(_deviceNode, desktopNode);
        }

        #endregion

        #region Sync Engine Methods

        /// <summary>
        /// Each view model carries RemoveSyncRelationship as its callback, so the user's choice in
        /// the view comes back to this controller together with the item's reference.
        /// </summary>
        protected override SyncRelationshipViewModel GetSyncRelationshipViewModel(IMediaItem visualMediaItem)
        {
            return new SyncRelationshipViewModel(visualMediaItem.Id,
                                                 _syncEngine.GetSyncRelationship(ViewModel.MediaSource, visualMediaItem),
                                                 RemoveSyncRelationship,
                                                 _deviceNode,
                                                 ViewModel.MediaSource);
        }

        /// <summary>
        /// The node counts as disconnected whenever its work queue is not connected.
        /// </summary>
        protected override bool IsNodeDisconnected()
        {
            return !_deviceNode.IsWorkQueueConnected;
        }

        private void RemoveSyncRelationship(IMediaRef id, bool isUserBlacklisted)
        {
            IMediaLibrary library = DataSource.Library;
            IMediaItem mediaItem = library.GetItemOrNull(id);

            // If the reference no longer resolves to an item in the library, nothing is changed.
            if (mediaItem == null)
            {
                return;
            }

            // A list tree node expands to its lists, and a plain item expands to the current
            // selection. For example, clicking one of three selected photos changes all three,
            // while clicking an unselected photo changes only that photo.
            IList<IMediaItem> selectedDiscreteMedia = (mediaItem is IMediaListTreeNode)
                                                          ? GetMediaItemsForLists((IMediaListTreeNode) mediaItem, isUserBlacklisted)
                                                          : GetSelectedDiscreteMediaItems(mediaItem);

            // Makes sure the item the user acted on is always in the set handed to the engine.
            if (!selectedDiscreteMedia.Contains(mediaItem))
            {
                selectedDiscreteMedia.Add(mediaItem);
            }

            _syncEngine.SetUserBlacklisting(ViewModel.MediaSource, selectedDiscreteMedia, isUserBlacklisted);
        }

        /// <summary>
        /// The result holds every flattened child list plus the node itself. Leaf media items are
        /// added only for the all-media list, and only when it is being un-blacklisted.
        /// </summary>
        private IList<IMediaItem> GetMediaItemsForLists(IMediaListTreeNode mediaItemListTreeNode, bool isUserBlacklisted)
        {
            List<IMediaItem> mediaItems =
                mediaItemListTreeNode.FlattenedChildLists.Select(l => l as IMediaItem).ToList();
            mediaItems.Add(mediaItemListTreeNode);

            if (mediaItemListTreeNode is IMediaItemList && ((IMediaItemList) mediaItemListTreeNode).IsAllMediaList
                && !isUserBlacklisted)
            {
                mediaItems.AddRange(((IMediaItemList) mediaItemListTreeNode).GetLeafMediaItems());
            }

            return mediaItems;
        }

        private IList<IMediaItem> GetSelectedDiscreteMediaItems(IMediaItem mediaItem)
        {
            IEnumerable<VisualMediaItemViewModel> discreteMediaItemViewModels = GetDiscreteMediaViewModels();

            IList<IMediaItem> selectedDiscreteMedia = discreteMediaItemViewModels.Where(i => i.IsSelected).
                Select(i => i.MediaItem).ToList();

            // If the clicked item is not among the selected ones, only that item is acted on and
            // the selection is ignored.
            if (!selectedDiscreteMedia.Any(i => i.Equals(mediaItem)))
            {
                return new List<IMediaItem> {mediaItem};
            }

            return selectedDiscreteMedia;
        }

        /// <summary>
        /// Uses the items of the currently selected collection. With no collection selected, the
        /// result is empty, so GetSelectedDiscreteMediaItems falls back to the single item.
        /// </summary>
        private IEnumerable<VisualMediaItemViewModel> GetDiscreteMediaViewModels()
        {
            if (ViewModel.SelectedCollection != null)
            {
                var itemViewModelList =
                    (VisualMediaItemListViewModel<IVisualMediaItem>) ViewModel.SelectedCollection;
                return itemViewModelList.Items.ToList();
            }

            return Enumerable.Empty<VisualMediaItemViewModel>();
        }

        #endregion
    }
}
