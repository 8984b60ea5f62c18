/*
 * Stands for the "All" list of a visual media source, and owns no items of its own. Each time
 * items are read, it gathers the items of every other collection from the parent
 * VisualMediaViewModel, drops duplicates that share a file path, and returns them in a new
 * collection. It checks for emptiness by asking the other collections directly, under their own
 * locks. Deletion covers this list's own media list plus whatever each real top-level list reports
 * for deletion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.VisualMedia
{
    public class AllVisualMediaItemListViewModel<T> : VisualMediaItemListViewModel<T>
        where T : IVisualMediaItem
    {
        private readonly MediaItemLibraryPathEqualityComparer _equalityComparer =
            new MediaItemLibraryPathEqualityComparer();

        private readonly VisualMediaViewModel _viewModel;

        internal AllVisualMediaItemListViewModel(
            VisualMediaViewModel viewModel,
            IMediaListTreeNode mediaList,
            Func<IMediaItem, SyncRelationshipViewModel> getSyncRelationshipFunc,
            MediaSource mediaSource,
            ICommand command,
            string commandName,
            uint sourceNodePin,
            IThumbnailAccess thumbnailAccess,
            ICommand addFolderCommand = null)
            : base(
            mediaList, getSyncRelationshipFunc, mediaSource, command, commandName, sourceNodePin, thumbnailAccess, null,
            addFolderCommand)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Each read builds a new collection, so changes made to the returned instance never reach
        /// the source lists.
        /// </summary>
        public override SafeObservableCollection<VisualMediaItemViewModel> Items
        {
            get { return GetAllItemsViewModel(); }
        }

        public override SafeObservableCollection<VisualMediaItemViewModel> FlattenedLeafItemVMs
        {
            get { return GetAllItemsViewModel(); }
        }

        /// <summary>
        /// Any stops at the first non-empty collection, so in the best case only one lock is taken.
        /// </summary>
        public override bool AnyFlattenedLeafItemVMs
        {
            get
            {
                // Don't iterate over "All" collection
                return _viewModel.AllCollections.Where(
                    collection => !((IMediaItemList) collection.MediaList).IsAllMediaList)
                    .Select(viewModel => (ICollection) viewModel.FlattenedLeafItemVMs)
                    .Any(collection =>
                        {
                            // Count is read under the collection's SyncRoot so it matches a
                            // consistent state of that collection.
                            lock(collection.SyncRoot)
                            {
                                return collection.Count > 0;
                            }
                        });
            }
        }

        public override IEnumerable<T> FlattenedMediaItems
        {
            // The cast assumes every gathered item wraps a T.
            get { return FlattenedLeafItemVMs.Select(visualMediaItemViewModel => (T) visualMediaItemViewModel.MediaItem); }
        }

        private SafeObservableCollection<VisualMediaItemViewModel> GetAllItemsViewModel()
        {
            var allItems = new SafeObservableCollection<VisualMediaItemViewModel>();
            // With no parent view model there is nothing to gather, so callers get an empty
            // collection rather than null.
            if (_viewModel == null)
                return allItems;

            // Distinct keeps the first occurrence in AllCollections order, so a file shown in
            // lists A and B appears once, from A.
            var allUniqueMediaErrors =
                _viewModel.AllCollections.Where(collection => !((IMediaItemList) collection.MediaList).IsAllMediaList)
                    .SelectMany(collection => collection.Items)
                    .Distinct(_equalityComparer);

            allItems.AddRange(allUniqueMediaErrors);

            return allItems;
        }

        public override IEnumerable<IMediaItem> GetItemsForDeletion()
        {
            var topLevelCollections =
                _viewModel.TopLevelCollections.Where(
                    collection => !((IMediaItemList) collection.MediaList).IsAllMediaList);
            // Union drops repeats by default equality, and this list's own MediaList comes first.
            return new[] {MediaList}.Union(topLevelCollections.SelectMany(collection => collection.GetItemsForDeletion()));
        }

        /// <summary>
        /// Matches view models by full file path. An item without a path is not equal to anything,
        /// not even to itself, so Distinct keeps every such item.
        /// </summary>
        internal class MediaItemLibraryPathEqualityComparer : IEqualityComparer<VisualMediaItemViewModel>
        {
            public bool Equals(VisualMediaItemViewModel x, VisualMediaItemViewModel y)
            {
                IFullPath xPath = x.MediaItem.FullPathOrNull();
                return xPath != null && xPath.Equals(y.MediaItem.FullPathOrNull());
            }

            public int GetHashCode(VisualMediaItemViewModel obj)
            {
                IFullPath objPath = obj.MediaItem.FullPathOrNull();
                // Pathless items all hash to 0, which is consistent with Equals because they never
                // compare equal.
                return objPath == null ? 0 : objPath.GetHashCode();
            }
        }
    }
}
