/*
 * Splits a menu item list into a default item, the first one, and the remaining items.
 */
using System.Collections.Generic;

namespace CalneVio.Common.ViewModel
{
    public class SyncViewModel
    {
        private readonly IList<SyncMenuItemViewModel> _syncMenuItemViewModels;

        public SyncViewModel(IList<SyncMenuItemViewModel> syncMenuItemViewModels)
        {
            // Takes index 0 and removes it from the caller's own list, which is then kept and
            // exposed shortened. An empty list throws.
            DefaultItem = syncMenuItemViewModels[0];
            syncMenuItemViewModels.RemoveAt(0);
            _syncMenuItemViewModels = syncMenuItemViewModels;
        }

        public IEnumerable<SyncMenuItemViewModel> SyncMenuItemViewModels
        {
            get
            {
                return _syncMenuItemViewModels;
            }
        }

        public SyncMenuItemViewModel DefaultItem { get; private set; }
    }
}
