/*
 * Builds the visual-media sidebar tree eagerly. The constructor wraps one media list node, creates
 * a child view model for each of its child lists recursively, and wires each child's
 * NestedItemsChanged to this node's OnItemsChanged. For lists backed by IFsdsList it mirrors the
 * list's loaded state through ListLoaded and exposes its folder path, which also supplies the
 * friendly tooltip. Filter and UnfilteredItemCount are held for the view, and thumbnail loading
 * for visible items is handed to the shared IThumbnailAccess.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync.SyncNodes;
using System.Threading;

#endregion

namespace CalneVio.Media.ViewModel.VisualMedia
{
    public class VisualMediaItemListViewModel<T> : MediaListItemViewModel<T, VisualMediaItemViewModel>
        where T : IVisualMediaItem
    {
        private int _unfilteredItemCount;
        private IFilter<VisualMediaItemViewModel> _filter;
        private bool _isLoaded;

        /// <summary>
        /// The sync relationship for each node comes from getSyncRelationshipFunc, called once for
        /// this list and once per child as the recursion descends; duplicate items are not blocked.
        /// </summary>
        internal VisualMediaItemListViewModel(IMediaListTreeNode mediaList,
                                              Func<IMediaItem, SyncRelationshipViewModel> getSyncRelationshipFunc,
                                              MediaSource mediaSource, ICommand command, String commandName,
                                              uint sourceNodePin, IThumbnailAccess thumbnailAccess,
                                              ImportFolderInfoHelper importFolderInfoHelper,
                                              ICommand addFolderCommand = null,
                                              ReaderWriterLockSlim syncLock = null)
            :
                base(
                (IMediaItemList<T>)mediaList, commandName, command, getSyncRelationshipFunc(mediaList), mediaSource,
                thumbnailAccess, importFolderInfoHelper, false, addFolderCommand, syncLock)
        {
            SourceNodePin = sourceNodePin;
            UnfilteredItemCount = Items.Count();
            _filter = null;
            var children = new List<MediaListItemViewModel<T, VisualMediaItemViewModel>>();
            foreach (IMediaListTreeNode child in mediaList.ChildLists)
            {
                // Each child gets the same command, pin, thumbnail access, helper and lock, its
                // own name as the command name, and no add-folder command.
                var childViewModel = new VisualMediaItemListViewModel<IVisualMediaItem>(child,
                                                                                   getSyncRelationshipFunc,
                                                                                   MediaSource,
                                                                                   Command,
                                                                                   child.Name, 
                                                                                   SourceNodePin,
                                                                                   thumbnailAccess,
                                                                                   importFolderInfoHelper, null, syncLock);

                childViewModel.NestedItemsChanged += OnItemsChanged;
                // Going through object lets the compiler accept the conversion between the two
                // closed generic types; as with any as-cast, it yields the child only when T is
                // IVisualMediaItem.
                var childViewModelConvert = (object)childViewModel as MediaListItemViewModel<T, VisualMediaItemViewModel>;
                childViewModelConvert.ParentList = this;
                children.Add(childViewModelConvert);
            }

            // Children are attached directly rather than through AddChild, so their existing leaf
            // items are not copied into this node's FlattenedLeafItemVMs here; later nested
            // changes still arrive through the handler attached above.
            Children = new SafeObservableCollection<MediaListItemViewModel<T, VisualMediaItemViewModel>>(children,
                                                                                                         null, syncLock);

            // Subscribes and then reads the current state right away, so IsLoaded is already
            // correct if the list finished loading before construction.
            if (MediaList is IFsdsList)
            {
                ((IFsdsList)MediaList).ListLoaded += OnListLoaded;
                UpdateIsLoaded();
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                OnPropertyChanged("IsLoaded");
            }
        }

        private void OnListLoaded(object sender, FsdsListLoadedEventArgs e)
        {
            UpdateIsLoaded();
        }

        /// <summary>
        /// Lists that are not IFsdsList leave IsLoaded at false.
        /// </summary>
        private void UpdateIsLoaded()
        {
            if (MediaList is IFsdsList)
            {
                IsLoaded = ((IFsdsList)MediaList).IsLoaded;
            }
        }

        public uint SourceNodePin { get; set; }

        /// <summary>
        /// Hides the base property, which always returns null; callers typed as the base class
        /// still get null.
        /// </summary>
        public new IFolderPath FolderPath
        {
            get
            {
                var list = MediaList as IFsdsList;
                if (list != null)
                {
                    return list.FolderPath;
                }

                return null;
            }
        }

        public IFilter<VisualMediaItemViewModel> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                OnPropertyChanged("Filter");
            }
        }

        public int UnfilteredItemCount
        {
            get { return _unfilteredItemCount; }
            set
            {
                _unfilteredItemCount = value;
                OnPropertyChanged("UnfilteredItemCount");
            }
        }

        public void LoadItemsInView(IList<IMediaItem> items)
        {
            // Passes the items currently in view to the shared thumbnail access.
            _thumbnailAccess.UpdateThumbnailsInView(items);
        }

        /// <summary>
        /// Shows the folder path as a friendly name through the converter, or null for lists with
        /// no folder path.
        /// </summary>
        protected override Object GetTooltip()
        {
            var converter = new FilePathToFriendlyNameConverter();
            if (FolderPath != null)
            {
                return converter.Convert(FolderPath.OriginalPath, typeof (string), null, CultureInfo.CurrentUICulture);
            }

            return null;
        }

        /// <summary>
        /// Unhooks ListLoaded and releases the relationship and items before the base Dispose runs
        /// its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (MediaList is IFsdsList)
                {
                    ((IFsdsList)MediaList).ListLoaded -= OnListLoaded;
                }

                if (SyncRelationship != null)
                {
                    SyncRelationship.Dispose();
                }
                ClearItems();
            }

            base.Dispose(disposing);
        }
    }
}
