/*
 * Defines collection-list providers in two layers: a non-generic base for adding folders, removal
 * commands and the media source, and a generic layer over item type T and view model TS that adds
 * top-level and all collections, the selected collection and selected media items.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CalneVio.Common.Utils;
using Torrora.Media;

namespace CalneVio.Media.ViewModel
{
	public interface ICollectionListProviderViewModelBase
	{
        void AddNewFolders(IEnumerable<string> folders);

        ICommand RemoveListKeyCommand { get; }

        ICommand RemoveListCommand { get;}

        MediaSource MediaSource { get; }
    }

    public interface ICollectionListProviderViewModel<T, TS> : ICollectionListProviderViewModelBase
        where T : IDiscreteMediaItem 
        where TS : IMediaItemViewModel
    {
        SafeObservableCollection<MediaListItemViewModel<T, TS>> TopLevelCollections { get; }

        IEnumerable<MediaListItemViewModel<T, TS>> AllCollections { get; }

        MediaListItemViewModel<T, TS> SelectedCollection { get; set; }

        IEnumerable<IMediaItem> GetSelectedMediaItems();

        IEnumerable<IMediaItem> GetSelectedMediaItems(MediaListItemViewModel<T, TS> selectedCollection);
    }
}
