/*
 * Limits autofill by item count. The constructor picks the selection mode and the number of free
 * slots, and each IsCapacityReached call uses one slot until none are left.
 */
namespace Torrora.Media.Sync.SyncControllers
{
    internal class TleAutofillCapacityManager<T> : IAutofillCapacityManager<T>
        where T: IMediaItem
    {
        int _remainingCapacity;

        public TleAutofillCapacityManager(int selectionCount, int maxLibrarySize)
        {
            // Example: 3 selected with a maximum of 10 leaves 7 slots for non-selected items. 12
            // selected with a maximum of 10 fills only the selection, with 10 slots.
            if (selectionCount > maxLibrarySize)
            {
                AutofillSelectionType = AutofillSelectionType.AutofillSelectedItems;
                _remainingCapacity = maxLibrarySize;
            }
            else
            {
                AutofillSelectionType = AutofillSelectionType.AutofillNonSelectedItems;
                _remainingCapacity = maxLibrarySize - selectionCount;
            }
        }

        public AutofillSelectionType AutofillSelectionType { get; protected set; }

        public virtual bool IsCapacityReached(T item, out bool addCurrentItem)
        {
            if (_remainingCapacity > 0)
            {
                --_remainingCapacity;
                addCurrentItem = true;
                return false;
            }

            addCurrentItem = false;
            return true;
        }
    }
}
