/*
 * Drives the visual media content for one source. It holds the top-level list view models, picks a
 * controller by node type, and builds the view and toolbar commands. It tracks the active view
 * mode and active content, and pushes the filter string onto the active content when that content
 * is filterable. AllCollections walks a snapshot of the lists, and GetSelectedMediaItems expands
 * the selected list, or every real list for "All", into media items. Dispose releases the
 * controller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Controllers.VisualMedia;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Media.View.VisualMedia;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.VisualMedia
{
    public class VisualMediaViewModel : ApplicationContentViewModel, IMediaApplicationContentViewModel,
                                        IToolbarContentProvider, ICollectionListProviderViewModel<IVisualMediaItem, VisualMediaItemViewModel>
    {
        private ActiveView _activeView;
        private object _activeContent;
        private string _filterString;
        private ItemsFilterableViewModel _filteredList;
        private MessageViewModel _libraryErrorContent;

        internal VisualMediaViewModel(IVisualMediaStrings stringResources, MediaSource mediaSource, INode sourceNode, int deviceOrdinal, DefaultThumbHelperBase defaultThumbHelper)
            : base(deviceOrdinal)
        {
            // Starting from an empty string means FilterString never returns null, and its setter
            // can compare against it safely.
            _filterString = string.Empty;
            Strings = stringResources;
            MediaSource = mediaSource;

            // NOTE IMPORTANT! If ActiveView is NOT explicitly set here, the first category will be Music when we browse an online library (from any device).
            ActiveView = ActiveView.Thumbnail;

            TopLevelCollections = new SafeObservableCollection<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>>(SafeObservableCollectionOptions.LowerPriority);

            // Folder lists can be added only for these sources; for others FsdsListAddHelper stays
            // null, and AddNewFolders would throw.
            switch (mediaSource)
            {
                case MediaSource.DesktopLibrary:
                case MediaSource.MassStorage:
                case MediaSource.TorroraLibrary:
                    FsdsListAddHelper = new FsdsListAddHelper(sourceNode, mediaSource, Strings);
                    break;
                default:
                    FsdsListAddHelper = null;
                    break;
            }

            // Device nodes get the GallaVia controller; every other node uses the desktop
            // controller.
            if (sourceNode is DeviceNode)
            {
                Controller = new GallaViaVisualMediaController(this, sourceNode, defaultThumbHelper);
            }
            else
            {
                Controller = new VisualMediaController(this, sourceNode, defaultThumbHelper);
            }

            // The command lambdas reach Controller when they run, and Dispose sets it to null, so
            // their CanExecute checks test for that.
            CreateCommands();
            _libraryErrorContent = null;

            // The view is created last, once the controller, commands and collections are all in
            // place.
            ViewSource = new VisualMediaView(this);
        }

        private void CreateCommands()
        {
            // Both view commands set ActiveView first, so the controller receives the mode that
            // was just chosen.
            DetailsViewCommand = new CommandBase(arg =>
                                                     {
                                                         ActiveView = ActiveView.Details;
                                                         Controller.ChangeFileItemView(ActiveView);
                                                     });

            ThumbnailViewCommand = new CommandBase(arg =>
                                                       {
                                                           ActiveView = ActiveView.Thumbnail;
                                                           Controller.ChangeFileItemView(ActiveView);
                                                       });

            // Removal is allowed only for a real list, not "All", that is one of the top-level
            // lists, and only while more than one top-level list remains. The controller must also
            // be present and the helper must allow folder lists to be altered on the source node.
            RemoveListCommand = new CommandBase(arg => Controller.RemoveList(arg as VisualMediaItemListViewModel<IVisualMediaItem>),
                                              arg => arg is VisualMediaItemListViewModel<IVisualMediaItem> && !((IMediaItemList)(arg as VisualMediaItemListViewModel<IVisualMediaItem>).MediaList).IsAllMediaList && 
                                                  TopLevelCollections.Count > 1 && TopLevelCollections.Contains(arg) && Controller != null &&
                                                  FsdsListAddHelper != null && FsdsListAddHelper.CanAlterFolderLists(Controller.SourceNode));

            // For keyboard usage (DEL); not data bound
            RemoveListKeyCommand = new CommandBase(arg => Controller.RemoveList(arg as VisualMediaItemListViewModel<IVisualMediaItem>),
                                                   arg =>
                                                   arg is IList && TopLevelCollections.Count > 1 && Controller != null &&
                                                   FsdsListAddHelper != null && FsdsListAddHelper.CanAlterFolderLists(Controller.SourceNode));

            // Clearing goes through the FilterString setter, which re-applies the filters.
            ResetFilterStringCommand = new CommandBase(arg => FilterString = string.Empty);
        }

        protected VisualMediaController Controller { get; private set; }

        public IEnumerable<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>> AllCollections
        {
            get 
            {
                // Iterate over a snapshot so that we can 
                // add a flattened collection without having to hold a lock on the active view.
                var topLevelCollectionsCopy = TopLevelCollections.SafeCopyToList();

                // Order is depth-first: each top-level list is followed by its flattened children.
                // The snapshot is taken when enumeration starts.
                foreach (var toplevelCollection in topLevelCollectionsCopy)
                {
                    yield return toplevelCollection;
                    foreach (var childCollection in toplevelCollection.FlattenedChildren)
                    {
                        yield return childCollection;
                    }
                }
            }
        }

        public MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel> SelectedCollection
        {
            // Returns null when no list is selected.
            get { return AllCollections.FirstOrDefault(x => x.IsSelected); }
            set
            {
                // Only marks the match as selected. A null or unknown value does nothing.
                var toSelect = AllCollections.FirstOrDefault(x => x.Equals(value));
                if (toSelect != null)
                    toSelect.IsSelected = true;
            }
        }

        public IEnumerable<IMediaItem> GetSelectedMediaItems()
        {
            return GetSelectedMediaItems(SelectedCollection);
        }

        public IEnumerable<IMediaItem> GetSelectedMediaItems(MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel> selectedCollection)
        {
            // With no list selected there is nothing to yield.
            if (selectedCollection == null)
                yield break;

            var collectionsToExpand = new List<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>>();
            // For "All", the "All" list comes first and is followed by every real top-level list
            // with its contents; otherwise only the chosen list is expanded.
            if (((IMediaItemList)selectedCollection.MediaList).IsAllMediaList)
            {
                // For example, with lists A and B, selecting "All" yields All, then A, A's child
                // lists and A's items, then B and its contents. Repeats are not removed.
                yield return selectedCollection.MediaList;

                // Add all lists and everything in them.
                collectionsToExpand.AddRange(
                    TopLevelCollections.SafeCopyToList()
                                       .Where(
                                           c => !((IMediaItemList)c.MediaList).IsAllMediaList));
            }
            else
            {
                collectionsToExpand.Add(selectedCollection);
            }

            foreach (var collection in collectionsToExpand)
            {
                yield return collection.MediaList;

                // Child lists are yielded as their media items before the flattened leaf items.
                foreach (var item in collection.FlattenedChildren)
                    yield return item.MediaItem;

                foreach (var item in collection.FlattenedMediaItems)
                    yield return item;
            }
        }

        public SafeObservableCollection<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>> TopLevelCollections { get; private set; }

        public VisualMediaItemListViewModel<IVisualMediaItem> AllItemsCollection { get; set; }
        
        public object ActiveContent
        {
            get { return _activeContent; }
            set
            {
                // Set regardless of reference, collections can update internally even if reference is same
                if (value == null || !value.Equals(_activeContent))
                {
                    // A null value always raises the change. An equal value is skipped.
                    _activeContent = value;
                    OnPropertyChanged("ActiveContent");
                    // FilteredList becomes null when the new content cannot be filtered.
                    FilteredList = ActiveContent as ItemsFilterableViewModel;
                }
            }
        }

        public ActiveView ActiveView
        {
            get { return _activeView; }
            set
            {
                _activeView = value;
                // Asks WPF to query command CanExecute again, so buttons that depend on the mode
                // refresh.
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged("ActiveView");
            }
        }

        public IVisualMediaStrings Strings { get; private set; }
        public MediaSource MediaSource { get; private set; }

        public bool IsToolbarVisible
        {
            get { return true; }
        }

        public string FilterString
        {
            get { return _filterString; }
            set
            {
                // The value must not be null, since Equals is called on it.
                if (!value.Equals(_filterString))
                {
                    _filterString = value;
                    // The filters are updated before the change is announced, so listeners see
                    // filtered content.
                    UpdateFilters();
                    OnPropertyChanged("FilterString");
                }
            }
        }

        // Note that this is really just used for the display - it reuses the objects from the ".Items" collections
        public ItemsFilterableViewModel FilteredList
        {
            get { return _filteredList; }
            private set
            {
                _filteredList = value;
                OnPropertyChanged("FilteredList");
            }
        }

        public MessageViewModel FilterEmptyMessage
        {
            get
            {
                // A new message is built on each read, with ResetFilterStringCommand as its
                // action.
                return new MessageViewModel(Strings.NoFilesMatchSearch, null, Language.___NoItemsMatchSearchHint,
                    ResetFilterStringCommand);
            }
        }

        public MessageViewModel LibraryErrorContent
        {
            get { return _libraryErrorContent; }
            set
            {
                _libraryErrorContent = value;
                OnPropertyChanged("LibraryErrorContent");
            }
        }

        protected void UpdateFilters()
        {
            var content = ActiveContent as ItemsFilterableViewModel;
            if (content != null)
            {
                // With an empty filter the empty-result flag is cleared, and the new filter then
                // matches every item.
                if (string.IsNullOrEmpty(FilterString))
                    content.IsFilteredCollectionEmpty = false;

                content.Filter = new VisualMediaFilter(FilterString);
            }
        }
        
        public FsdsListAddHelper FsdsListAddHelper { get; private set; }

        public void AddNewFolders(IEnumerable<string> folders)
        {
            FsdsListAddHelper.AddNewFolders(folders);
        }

        public ICommand RemoveListKeyCommand { get; private set; }

        public ICommand RemoveListCommand { get; private set; } // argument is MediaListItemViewModel
        public ICommand DetailsViewCommand { get; private set; }
        public ICommand ThumbnailViewCommand { get; private set; }
        public ICommand ResetFilterStringCommand { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Controller is set to null after disposal, so command checks that test for a
                // missing controller fail afterwards.
                Controller.Dispose();
                Controller = null;
            }
            base.Dispose(disposing);
        }
    }
}
