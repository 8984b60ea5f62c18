/*
 * Backs a list of collections for one node pin. It exposes the provider view model, copy, sync and
 * delete commands that queue work with the application, a drag source built over the provider's
 * selection, and a drop target that passes dropped folders to the provider. The target list view
 * model for the pin is looked up once in the constructor and decides whether copy, sync and delete
 * may run. CreateDragDropHandlers must run before ListsDropHandler is used. DropEffects should be
 * set before that call, because its value is captured then.
 */
namespace CalneVio.Media.ViewModel {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Torrora.Common.Filesystem;
    using CalneVio.Common;
    using CalneVio.Common.Handlers;
    using CalneVio.Common.Resources;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.ViewModel.Helpers;
    using CalneVio.Media.DragAndDrop;
    using CalneVio.Media.ViewModel.Music;
    using CalneVio.Services.Device;
    using Torrora.Media;
    using Torrora.Media.Music;
    using Torrora.Media.Sync.SyncNodes;

    /// <summary>
    /// T is the discrete item type the provider lists and TS is its item view model type. The
    /// MediaListItemViewModel casts in the commands use the same pair, so list items built with
    /// other type arguments are ignored.
    /// </summary>
    public class CollectionListViewModel<T, TS> : ViewModelBase, ICollectionListViewModel, ICollectionListProviderViewModelBase, ISyncableItemsViewModel where T : IDiscreteMediaItem
                                                                                          where TS : IMediaItemViewModel {
        private readonly ICollectionListProviderViewModel<T, TS> _providerViewModel;
        private readonly bool _supportsDrop;

        /// <summary>
        /// Overload for lists without add or remove commands; all three stay null.
        /// </summary>
        internal CollectionListViewModel(uint sourceNodePin, MediaSource mediaSource, ICollectionListProviderViewModel<T, TS> providerViewModel, bool supportsDrop,
                                         string contentTitle) : this(sourceNodePin, mediaSource, providerViewModel, null, null, null, supportsDrop, contentTitle) {
        }

        internal CollectionListViewModel(uint sourceNodePin, MediaSource mediaSource, ICollectionListProviderViewModel<T, TS> providerViewModel,
                                         ICommand addListCommand, ICommand removeListCommand, ICommand removeListKeyCommand, bool supportsDrop, string contentTitle) {
            this.MediaSource = mediaSource;
            this._providerViewModel = providerViewModel;
            this._supportsDrop = supportsDrop;
            this.AddListCommand = addListCommand;
            this.RemoveListCommand = removeListCommand;
            this.RemoveListKeyCommand = removeListKeyCommand;
            this.ContentTitle = contentTitle;
            // Looked up by pin from the application registry. Every command predicate, and the
            // drop predicate given to the drag source, goes through this object.
            this.TargetListViewModel = MediaSyncApplication.Application.TargetListViewModelRegistry.GetTargetListViewModel(sourceNodePin);

            // Set up drag source handler
            this.DragSourceHelper = new DragSourceHelper(sourceNodePin, mediaSource, () => this.ProviderViewModel.GetSelectedMediaItems(), d => this.TargetListViewModel.SyncItemsCommandCanExecute(d, this.MediaSource));

            // The command parameter is the destination node, and the items come from the last
            // right-clicked list, not from the parameter. Nothing is queued unless
            // LastRightClickedNode is a MediaListItemViewModel<T, TS>. The last argument to
            // QueueItemsForCopy is true.
            this.CopySelectedItemsCommand = new CommandBase(p => {
                                                                var mediaListItemViewModel = this.LastRightClickedNode as MediaListItemViewModel<T, TS>;
                                                                if(mediaListItemViewModel != null) {
                                                                    MediaSyncApplication.Application.QueueItemsForCopy(this.TargetListViewModel.SourceNode, (INode)p, this.MediaSource, this.ProviderViewModel.GetSelectedMediaItems(mediaListItemViewModel).ToList(), true);
                                                                }
                                                            }, p => this.TargetListViewModel.SyncItemsCommandCanExecute((INode)p, this.MediaSource));

            // Same as copy except that it passes false as the last argument; both share the same
            // can-execute check against the target list.
            this.SyncSelectedItemsCommand = new CommandBase(p => {
                                                                var mediaListItemViewModel = this.LastRightClickedNode as MediaListItemViewModel<T, TS>;
                                                                if(mediaListItemViewModel != null) {
                                                                    MediaSyncApplication.Application.QueueItemsForCopy(this.TargetListViewModel.SourceNode, (INode)p, this.MediaSource, this.ProviderViewModel.GetSelectedMediaItems(mediaListItemViewModel).ToList(), false);
                                                                }
                                                            }, p => this.TargetListViewModel.SyncItemsCommandCanExecute((INode)p, this.MediaSource));

            // Unlike copy and sync, delete takes the list item itself as its parameter. Its items
            // are de-duplicated before they are queued.
            this.DeleteSelectedItemsCommand = new CommandBase(p => {
                                                                  var mediaListItemViewModel = p as MediaListItemViewModel<T, TS>;
                                                                  if(mediaListItemViewModel != null) {
                                                                      MediaSyncApplication.Application.QueueItemsForDelete(this.TargetListViewModel.SourceNode, this.MediaSource, mediaListItemViewModel.GetItemsForDeletion().ToList().Distinct(),true);
                                                                      // For music, deleting the all-media list or the
                                                                      // playlists list also queues the provider's
                                                                      // playlists for deletion, with false as the last
                                                                      // argument. The cast needs the provider to implement
                                                                      // IMusicTracksViewModel and throws otherwise.
                                                                      if (this.MediaSource == MediaSource.Music) {
                                                                          if (mediaListItemViewModel.MediaList.IsAllMediaList ||
                                                                              (mediaListItemViewModel.MediaList.Id.Equals(MusicLibraryConstants.PlaylistsId))) {
                                                                              IMusicTracksViewModel mediaProviderViewModel =
                                                                                  (IMusicTracksViewModel)_providerViewModel;
                                                                              MediaSyncApplication.Application.QueueItemsForDelete(this.TargetListViewModel.SourceNode,
                                                                                                                                    this.MediaSource,
                                                                                                                                    mediaProviderViewModel.Playlists.GetItemsForDeletion().ToList(),false);
                                                                          }
                                                                      }
                                                                  }
                                                              }, p => p is MediaListItemViewModel<T, TS> && this.TargetListViewModel.DeleteListCommandCanExecute());
        }

        #region properties

        public MediaSource MediaSource { get; private set; }
        public TargetListViewModel TargetListViewModel { get; private set; }

        #endregion

        #region Commands

        #region copy/sync

        public ICommand CopySelectedItemsCommand { get; private set; }
        public ICommand SyncSelectedItemsCommand { get; private set; }
        public ICommand DeleteSelectedItemsCommand { get; private set; }

        #endregion

        #endregion

        #region drag and drop n' handlers

        public DragSourceHelper DragSourceHelper { get; private set; }

        #endregion

        #region ICollectionListViewModel Members

        // If a user right clicked the music device node beore clicking on a music list, we store some of that information in the collection list viewmodel
        public object LastRightClickedNode { get; set; }

        public ICollectionListProviderViewModel<T, TS> ProviderViewModel {
            get { return this._providerViewModel; }
        }

        public ICommand AddListCommand { get; private set; }

        /// <summary>
        /// Hands folder paths straight to the provider; the drop handler's command calls this.
        /// </summary>
        public void AddNewFolders(IEnumerable<string> folders) {
            this.ProviderViewModel.AddNewFolders(folders);
        }

        public ICommand RemoveListKeyCommand { get; private set; }
        public ICommand RemoveListCommand { get; private set; }
        public string ContentTitle { get; set; }

        #region Drag & Drop calls and handlers

        public bool SupportsDrop {
            get { return this._supportsDrop; }
        }

        public IDropTargetHandler ListsDropHandler { get; private set; }

        public Func<DragDropEffects> DropEffects { get; set; }

        /// <summary>
        /// Loads the illustration resources, then builds a drop handler. Its command runs only for
        /// a non-empty sequence of strings, its path filter keeps only existing folders, and its
        /// final delegate always returns true.
        /// </summary>
        public void CreateDragDropHandlers() {
            this.LoadDragDropResources();

            // The current DropEffects delegate is passed by value, so assigning the property later
            // does not reach this handler.
            this.ListsDropHandler = new FileSystemDropTargetHandler(new SafeFileSystemCommand(arg => this.AddNewFolders(arg as IEnumerable<string>),
                                                                                              arg => arg is IEnumerable<string> && (arg as IEnumerable<string>).Count() > 0, Language.___UnexpectedCutCopyError),
                                                                    path => this.IsPathAFolder(path), this.DropEffects, () => true);

            // Removing before adding leaves the current handler with exactly one
            // OnDropHandlerAttached subscription.
            this.UnsubscribeDragDropHandlers();
            this.ListsDropHandler.Attached += this.OnDropHandlerAttached;
        }

        /// <summary>
        /// Answers from FolderPath.IsFolderExists for the dropped path.
        /// </summary>
        private bool IsPathAFolder(string path) {
            var folderPath = new FolderPath(path);
            return folderPath.IsFolderExists;
        }

        private void LoadDragDropResources() {
            var dic = new ResourceDictionary {
                                                 Source = new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/DragDropIllustrations.xaml")
                                             };
            Application.Current.Resources.MergedDictionaries.Add(dic);
        }

        private void OnDropHandlerAttached(object sender, EventArgs e) {
            // If the FolderDropIllustration resource is missing or not a FrameworkElement, the
            // illustration becomes null and no data context is set. Otherwise the illustration
            // binds to the drop handler.
            this.ListsDropHandler.DropIllustration = Application.Current.Resources["FolderDropIllustration"] as FrameworkElement;
            if(this.ListsDropHandler.DropIllustration != null) {
                this.ListsDropHandler.DropIllustration.DataContext = this.ListsDropHandler;
            }
        }

        private void UnsubscribeDragDropHandlers() {
            if(this.ListsDropHandler != null) {
                this.ListsDropHandler.Attached -= this.OnDropHandlerAttached;
            }
        }

        #endregion

        #region dispose

        /// <summary>
        /// Detaches the attach event before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                this.UnsubscribeDragDropHandlers();
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
