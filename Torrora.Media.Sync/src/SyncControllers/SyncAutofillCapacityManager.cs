/*
 * Adds a byte budget on top of the count-based autofill limit. A candidate that passes the base
 * item count is tentatively added to the sync set, and it stays only if the size increase it
 * reports still fits the available space. The constructor fixes the selection mode and the budget.
 * IsCapacityReached then runs once per candidate and adds up the accepted sizes.
 */
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncControllers
{
    internal class SyncAutofillCapacityManager<T>:TleAutofillCapacityManager<T>
        where T:IMediaItem
    {
        long _autofillSize;
        readonly long _availableSpace;
        readonly IMemoryInformation _memoryInformation;
        readonly ISyncSet _syncSet;

        public SyncAutofillCapacityManager(ISyncSet syncSet, IMemoryInformation memoryInformation, int selectedItemCount, int maxItemCount)
            : base(selectedItemCount, maxItemCount)
        {
            _syncSet = syncSet;
            _memoryInformation = memoryInformation;
            // The larger free space of the device is used only when the selection fits and the
            // base chose to fill with non-selected items. In every other case the budget is the
            // space set aside for the selection.
            if (_memoryInformation.SelectionFitsAvailableSpace && AutofillSelectionType == AutofillSelectionType.AutofillNonSelectedItems)
            {// try to fit more into the lib
                AutofillSelectionType = AutofillSelectionType.AutofillNonSelectedItems;
                _availableSpace = _memoryInformation.AvailableSize;
            }
            else
            {// have to fit the selection
                AutofillSelectionType = AutofillSelectionType.AutofillSelectedItems;
                _availableSpace = _memoryInformation.AvailableSizeForSelection;
            }
            _availableSpace = AdjustAvailableSpace(_availableSpace);
        }

        public override bool IsCapacityReached(T candidate, out bool addSelectedItem)
        {
            var baseReachedCapacity = base.IsCapacityReached(candidate, out addSelectedItem);
            if (baseReachedCapacity)
            {
                return baseReachedCapacity;
            }

            // Adding the candidate yields its size increase. A null result counts as not reached,
            // and the item is reported as not added.
            var sizeInfo = _syncSet.AddItem(candidate);
            addSelectedItem = false;
            if (sizeInfo == null)
            {
                return false;
            }
            
            long size = sizeInfo.TotalSizeIncrease;
            // Example: with a 100 MB budget and 95 MB already accepted, a 6 MB increase totals 101
            // MB, so the item is removed again and capacity is reached.
            if (size + _autofillSize > _availableSpace)
            {
                _syncSet.RemoveItem(candidate);
                return true;
            }

            _autofillSize += size;
            addSelectedItem = true;
            return false;
        }

        private static long AdjustAvailableSpace(long availableSpace)
        {
            // Example: 5,000,000 bytes become 3,951,424, and anything at or below 1,048,576 is
            // clamped to 0, so nothing fits.
            availableSpace -= 1024 * 1024;//subtract 1 MB for safety measure
            if (availableSpace < 0)
            {
                availableSpace = 0;
            }
            return availableSpace;
        }
    }
}
