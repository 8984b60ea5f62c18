/*
 * Keeps one navigation view model per device pin and keeps their selected main navigation section
 * in step. Registering a device subscribes to its navigation content's property changes and starts
 * it on the section cached from earlier selections. Whenever any registered device's current item
 * changes, the handler stores that item's order, so the next device added opens on the same
 * section. The dictionary is guarded by a lock, and readers get a copy of it rather than the live
 * map.
 */
namespace CalneVio.Media
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    
    using Common;
    using Common.ViewModel;
    using Media;
    using ViewModel;
    
    
    internal class MainNavigationCommandPool
    {
        
        private bool _blockingNavigationContentChanged;
        
        /// <summary>
        /// Order of the last selected main navigation item; 0 means nothing is selected.
        /// </summary>
        private int _currentNavItem;
        
        private readonly IDictionary<uint, NavigationViewModel> _navigationItems;
        
        private readonly object _navigationItemsLocker = new object();
        
        internal MainNavigationCommandPool()
        {
            _navigationItems = new Dictionary<uint, NavigationViewModel>();
        }
        
        internal void AddNavigationCommandsForDevice(uint devicePin, CalneVio.Media.ViewModel.NavigationViewModel navigationViewModel)
        {
            navigationViewModel.NavigationContent.PropertyChanged += OnNavigationContentChanged;
            lock (_navigationItemsLocker)
            {
                // With a cached order of 0 the new device starts with no item; otherwise First
                // throws if none of its main items has that order.
                navigationViewModel.NavigationContent.CurrentNavigationItem = _currentNavItem != 0
                    ? navigationViewModel.NavigationContent.MainNavigationItems.First(i => i.Order == _currentNavItem)
                    : null;
                // Indexer assignment replaces any view model already held for the same pin.
                _navigationItems[devicePin] = navigationViewModel;
            }
        }
        
        internal void RemoveNavigationCommandsForDevice(uint devicePin)
        {
            lock (_navigationItemsLocker)
            {
                NavigationViewModel navigationViewModel;
                if (_navigationItems.TryGetValue(devicePin, out navigationViewModel))
                {
                    navigationViewModel.NavigationContent.PropertyChanged -= OnNavigationContentChanged;
                    _navigationItems.Remove(devicePin);
                }
            }
        }
        
        private void OnNavigationContentChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentNavigationItem" && !_blockingNavigationContentChanged)
            {
                // The flag makes the handler ignore CurrentNavigationItem changes raised while it
                // is already running.
                _blockingNavigationContentChanged = true;
                var navigationContent = (ContentNavigationViewModel)sender;
                CacheCurerntNavItem(navigationContent.CurrentNavigationItem);
                _blockingNavigationContentChanged = false;
            }
        }
        
        private void CacheCurerntNavItem(IMainNavigationItemViewModel currentNavItem)
        {
            _currentNavItem = currentNavItem == null ? 0 : currentNavItem.Order;
        }
        
        internal System.Collections.Generic.IDictionary<uint, NavigationViewModel> NavigationItems
        {
            get
            {
                lock (_navigationItemsLocker)
                {
                    // Hands out a copy, so callers can enumerate or index it without holding the
                    // lock.
                    return new Dictionary<uint, NavigationViewModel>(_navigationItems);
                }
            }
        }
        
        internal IMainNavigationItemViewModel GetMainNavigationViewModel(uint devicePin, Torrora.Media.MediaType mediaType)
        {
            // Throws KeyNotFoundException for an unregistered pin. The media type's numeric value
            // must equal an item's Order, or First throws.
            var navigationViewModel = NavigationItems[devicePin];
            var mainNavSequence = (int)mediaType;
            return navigationViewModel.NavigationContent.MainNavigationItems.First(nvm => nvm.Order == mainNavSequence);
        }
    }
}
