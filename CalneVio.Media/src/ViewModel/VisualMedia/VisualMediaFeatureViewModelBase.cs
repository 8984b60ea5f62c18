/*
 * Adds create-once lookup for visual media features. CreateContentViewModel and
 * CreateCollectionsViewModel first return any view model already registered for the pin; otherwise
 * they build one, register it with the base and return it. For the desktop, the subclass's
 * CreateDesktopViewModels must fill _foldersViewModel, which becomes both the desktop content and
 * the provider for the desktop collection list. For a device, the content view model must exist
 * before the collections view model, because the collection list is built over it.
 */
using Microsoft.Practices.Unity;

using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.VisualMedia;
using CalneVio.Media.ViewModel.Sharing;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.VisualMedia {
    public abstract class VisualMediaFeatureViewModelBase: NodeFeatureViewModel {
        protected VisualMediaViewModel _foldersViewModel;

        #region abstract methods
        public abstract void CreateDesktopViewModels(DesktopNode desktopNode);
        public abstract VisualMediaViewModel CreateDeviceViewModel(DeviceNode deviceNode, int deviceOrdinal);

        #endregion

        #region properties
        /// <summary>
        /// Hides the base Controller with the visual media type. The getter casts, so a base
        /// controller of another non-null type makes it throw InvalidCastException.
        /// </summary>
        internal new VisualMediaFeatureController Controller { get => (VisualMediaFeatureController)base.Controller;
            set => base.Controller = value;
        }

        /// <summary>
        /// Cast of the registered desktop content; null until that content has been created.
        /// </summary>
        internal VisualMediaViewModel ComputerViewModel => (VisualMediaViewModel)this._desktopViewModel;

        public object Content => ActiveContent;

        #endregion

        #region Content ViewModel

        /// <summary>
        /// Create and return a view model that represents the main content of a feature viewmodel.
        /// </summary>
        /// <param name="devicePin"></param>
        /// <param name="deviceOrdinal"></param>
        /// <returns></returns>
        public override ApplicationContentViewModel CreateContentViewModel(uint devicePin, int deviceOrdinal) {
            ApplicationContentViewModel viewModel = this.GetContentViewModel(devicePin);
            if(viewModel != null) { return viewModel; }

            INode node;

            if(devicePin == 0) {
                // The desktop node comes from the container's NodeRegistry; device nodes come from
                // the sync API's registry, looked up by pin.
                var registry = MediaSyncApplication.Resolver.Resolve<NodeRegistry>();
                var desktopNode = registry.Desktop;

                node = desktopNode;

                // Now create the browsing view models for the desktop
                this.CreateDesktopViewModels(node as DesktopNode);
                // Whatever the subclass assigned. If it left the field null, null is registered
                // and the next call builds again.
                viewModel = this._foldersViewModel;
            }
            else {

                var mediaSync = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
                node = mediaSync.NodeRegistry.GetNode(devicePin);
                // The node is cast with as, so a node that is not a DeviceNode reaches the factory
                // as null.
                viewModel = this.CreateDeviceViewModel(node as DeviceNode, deviceOrdinal);

            }
            
            // Store the view model object
            this.AddContentViewModel(devicePin, viewModel);

            return viewModel;
        }
        #endregion

        #region Collections ViewModel
        public override SecondaryNavigationViewModel CreateCollectionsViewModel(uint devicePin) {
            SecondaryNavigationViewModel viewModel = this.GetCollectionsViewModel(devicePin);
            if(viewModel != null) { return viewModel; }

            if (devicePin == 0) {
                // Desktop lists support drop and get the folders view model's remove commands. The
                // add command is null when that view model has no list add helper.
                var collectionList = new CollectionListViewModel<IVisualMediaItem, VisualMediaItemViewModel>(devicePin, ComputerViewModel.MediaSource, this._foldersViewModel,
                                                                                                             this._foldersViewModel.FsdsListAddHelper != null ? this._foldersViewModel.FsdsListAddHelper.AddFolderCommand : null,
                                                                                                             this._foldersViewModel.RemoveListCommand, this._foldersViewModel.RemoveListKeyCommand, true, this._foldersViewModel.Strings.AllFileItems);
            
                viewModel = new SecondaryNavigationViewModel(collectionList);

            }
            else {
                // Device lists reuse the device content view model as provider, get no list
                // commands and do not support drop. The title still comes from the computer's
                // strings, so desktop content must exist as well.
                var controllerViewModel = (VisualMediaViewModel)this.GetContentViewModel(devicePin);
                var collectionList = new CollectionListViewModel<IVisualMediaItem, VisualMediaItemViewModel>(devicePin, controllerViewModel.MediaSource, controllerViewModel, false, this.ComputerViewModel.Strings.AllFileItems);
                

                viewModel = new SecondaryNavigationViewModel(collectionList);
            }

            this.AddCollectionsViewModel(devicePin, viewModel);

            
            return viewModel;
        }
        #endregion

        protected override void Dispose(bool isDisposing) {
            if(isDisposing) {
                // Clears the status bar content before the base disposes the controller and view
                // models.
                this.StatusBarContent = null;
            }
            base.Dispose(isDisposing);
        }
    };
}
