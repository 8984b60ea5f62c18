/*
 * A plain holder that pairs a media source and a display name with the collection list view model
 * for that group. All three values are set by the constructor and remain publicly settable
 * afterwards.
 */
using System;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.Sharing
{
    public class CollectionCategoryGrouping
    {
        public CollectionCategoryGrouping(MediaSource mediaSource, String groupDisplayName, ICollectionListViewModel collectionListViewModels)
        {
            MediaSource = mediaSource;
            GroupDisplayName = groupDisplayName;
            CollectionListViewModel = collectionListViewModels;
        }

        public MediaSource MediaSource { get; set; }
        public String GroupDisplayName { get; set; }
        public ICollectionListViewModel CollectionListViewModel { get; set; }
    }
}
