/*
 * Base for a feature that shows content and collection navigation per node, keyed by device pin,
 * where pin 0 is the desktop. Subclasses build view models through the two abstract factories and
 * register them with AddContentViewModel and AddCollectionsViewModel. Desktop view models go into
 * dedicated fields; device view models go into dictionaries guarded by one lock. Initialize
 * creates the desktop pair and makes both active. Removing a pin disposes its view models, and
 * Dispose disposes the controller, the desktop pair and the device view models.
 */
using System.Collections.Generic;

using CalneVio.Media.Controllers;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.Sharing;

namespace CalneVio.Media.ViewModel {
    public abstract class NodeFeatureViewModel : ApplicationContentViewModel {
        private ApplicationContentViewModel _activeContent;
        private SecondaryNavigationViewModel _activeCollectionContent;
        protected ApplicationContentViewModel _desktopViewModel;

        // lock object for _viewModels
        private readonly object _deviceContentLock = new object();

        // The device view models stored in this content provider
        private readonly IDictionary<uint, ApplicationContentViewModel> _deviceViewModels;

        private SecondaryNavigationViewModel _desktopNavigationViewModel;
        /// <summary>
        /// Navigation view models by pin, guarded by the same lock as the content dictionary.
        /// Unlike content, the desktop entry under pin 0 is stored here too.
        /// </summary>
        private readonly IDictionary<uint, SecondaryNavigationViewModel> _deviceNavigationViewModels;

        private bool _showDragMediaTip = false;

        // Here we should create the feature's concrete type of content view model based on the device pin. 
        // The desktop device pin is 0
        public abstract ApplicationContentViewModel CreateContentViewModel(uint devicePin, int deviceOrdinal);
        public abstract SecondaryNavigationViewModel CreateCollectionsViewModel(uint devicePin);

        protected NodeFeatureViewModel() {
            this._deviceViewModels = new Dictionary<uint, ApplicationContentViewModel>();
            this._deviceNavigationViewModels = new Dictionary<uint, SecondaryNavigationViewModel>();
        }

        public virtual void Initialize() {
            // Pin 0 with ordinal 0 builds the desktop content; the factory is what registers it
            // with the base.
            var item = this.CreateContentViewModel(0u, 0);
            this.ActiveContent = item;


            var collectionItem = this.CreateCollectionsViewModel(0u);
            this.ActiveCollectionContent = collectionItem;
        }

        #region properties

        public NodeFeatureController Controller { get ; protected set; }

        public ApplicationContentViewModel ActiveContent {
            get { return this._activeContent; }
            set {
                this._activeContent = value;
                this.OnPropertyChanged("ActiveContent");
            }
        }
        public SecondaryNavigationViewModel ActiveCollectionContent {
            get { return this._activeCollectionContent; }
            set {
                this._activeCollectionContent = value;
                this.OnPropertyChanged("ActiveCollectionContent");
            }
        }
        #endregion

        /// <summary>
        /// Pin 0 sets the desktop field without taking the lock. Other pins overwrite any entry
        /// already held under that pin.
        /// </summary>
        protected void AddContentViewModel(uint devicePin, ApplicationContentViewModel viewModel) {
            if (devicePin == 0) {
                this._desktopViewModel = viewModel;
                return;
            }

            lock (this._deviceContentLock) {
                this._deviceViewModels[devicePin] = viewModel;
            }
        }

        /// <summary>
        /// Pin 0 is ignored, so the desktop view model lives until Dispose. For other pins the view
        /// model is removed and disposed while the lock is held.
        /// </summary>
        public void RemoveContentViewModel(uint devicePin) {
            if(devicePin == 0) { return; }
            
            lock(this._deviceContentLock) {
                if (this._deviceViewModels.TryGetValue(devicePin, out var viewModel)) {
                    this._deviceViewModels.Remove(devicePin);
                    viewModel.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike AddContentViewModel, pin 0 does not return early: the desktop navigation view
        /// model is set in its field and is also stored in the dictionary.
        /// </summary>
        protected void AddCollectionsViewModel(uint devicePin, SecondaryNavigationViewModel viewModel) {
            if(devicePin == 0) {
                this._desktopNavigationViewModel = viewModel;
            }
            lock(this._deviceContentLock) {
                this._deviceNavigationViewModels[devicePin] = viewModel;
            }
        }

        /// <summary>
        /// Pin 0 is ignored. For other pins the entry is removed and disposed while the lock is
        /// held.
        /// </summary>
        public void RemoveCollectionsViewModel(uint devicePin) {
            if(devicePin == 0) { return; }

            lock(this._deviceContentLock) {
                if (this._deviceNavigationViewModels.TryGetValue(devicePin, out var viewModel)) {
                    this._deviceNavigationViewModels.Remove(devicePin);
                    viewModel.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is registered for the pin. The Create methods treat null as
        /// not yet created and build a new one.
        /// </summary>
        internal ApplicationContentViewModel GetContentViewModel(uint devicePin) {
            ApplicationContentViewModel deviceViewModel = null;
            if (devicePin == 0) {
                if(this._desktopViewModel != null) {
                    deviceViewModel = this._desktopViewModel;
                }
            }
            else {
                lock (this._deviceContentLock) {
                    this._deviceViewModels.TryGetValue(devicePin, out deviceViewModel);
                }
            }

            return deviceViewModel;
        }

        /// <summary>
        /// Virtual so a subclass can change the lookup. It follows the same null-on-miss rule as
        /// GetContentViewModel, and pin 0 reads the field rather than the dictionary.
        /// </summary>
        internal virtual SecondaryNavigationViewModel GetCollectionsViewModel(uint devicePin) {
            SecondaryNavigationViewModel collectionViewModel = null;
            if(devicePin == 0) {
                if(this._desktopNavigationViewModel != null) {
                    collectionViewModel = this._desktopNavigationViewModel;
                }
            }
            else {
                lock(this._deviceContentLock) {
                    this._deviceNavigationViewModels.TryGetValue(devicePin, out collectionViewModel);
                }
            }

            return collectionViewModel;
        }



        #region Properties
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowDragMediaTip {
            get => _showDragMediaTip;
            set {
                if(_showDragMediaTip != value) {
                    _showDragMediaTip = value;
                    this.OnPropertyChanged("ShowDragMediaTip");
                }
            }
        }
        #endregion

        /// <summary>
        /// The controller and the desktop pair are disposed and cleared first. Both dictionaries
        /// are then copied and emptied under the lock, and the copies are disposed after the lock
        /// is released, so device Dispose calls never run while it is held.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(this.Controller != null) {
                    this.Controller.Dispose();
                    this.Controller = null;
                }

                if(this._desktopViewModel != null) {
                    this._desktopViewModel.Dispose();
                    this._desktopViewModel = null;
                }
                if(this._desktopNavigationViewModel != null) {
                    this._desktopNavigationViewModel.Dispose();
                    this._desktopNavigationViewModel =null;
                }

           
                // In order to minimize lock time, lets copy the dictionary out
                IDictionary<uint, ApplicationContentViewModel> viewModelDictionary;
                IDictionary<uint, SecondaryNavigationViewModel> viewModelSecondaryNavigationDictionary;
                lock(this._deviceContentLock) {
                    viewModelDictionary = new Dictionary<uint, ApplicationContentViewModel>(this._deviceViewModels);
                    this._deviceViewModels.Clear();

                    viewModelSecondaryNavigationDictionary = new Dictionary<uint, SecondaryNavigationViewModel>(this._deviceNavigationViewModels);
                    this._deviceNavigationViewModels.Clear();
                }
                // Dispose all the collected device content view models
                foreach(KeyValuePair<uint,ApplicationContentViewModel> item in viewModelDictionary) {
                    item.Value.Dispose();
                }

                //Dispose all device collection view models
                foreach(KeyValuePair<uint, SecondaryNavigationViewModel> item in viewModelSecondaryNavigationDictionary) {
                    item.Value.Dispose();
                }
            }
            base.Dispose(disposing);
        }


    }
}
