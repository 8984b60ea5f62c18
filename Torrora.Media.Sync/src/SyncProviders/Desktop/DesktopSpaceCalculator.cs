/*
 * Keeps running byte totals for a destination sync as items are checked and unchecked on the
 * source. Each change goes through the sync set, and its reported size is split by whether the
 * item already sits on the destination. New content grows the selected total, present content
 * grows the existing total, and unchecking present content moves its size from existing to freed.
 * Drive space and these totals are reported through GetMemoryInformation and the
 * MemoryInformationChanged event. Construction and Reset both clear the sync set along with the
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncProviders.Desktop
{
    /// <summary>
    /// Tracks the current space used in the all media over the sync, and increases and decreases the value as the
    /// selection state changes over the course of the sync.
    /// </summary>
    public sealed class DesktopSpaceCalculator : DisposableBase, IDestinationSizeProvider
    {
        private readonly IDriveInfo _driveInfo;
        private readonly IDestinationContent _content;
        private readonly ISyncSet _syncSet;
        /// <summary>
        /// Bytes of selected items that are not yet present on the destination.
        /// </summary>
        private long _selectedSize;
        /// <summary>
        /// Bytes of selected items already present on the destination.
        /// </summary>
        private long _existingSize;
        /// <summary>
        /// Bytes of present items that were unchecked; checking such an item again pays its size
        /// back.
        /// </summary>
        private long _freedSize;

        #region Constructors

        public DesktopSpaceCalculator(IDriveInfo driveInfo, IDestinationContent content, ISyncSet syncSet)
        {
            Validate.ParamNotNull(content, "content");
            Validate.ParamNotNull(driveInfo, "drive");
            Validate.ParamNotNull(syncSet, "syncSet");

            _driveInfo = driveInfo;
            _content = content;
            _syncSet = syncSet;
            // This also resets the sync set, so a new calculator starts from an empty selection.
            ResetCounters();
        }

        #endregion

        public void Reset()
        {
            // Clearing comes first and orphaned items are then re-added as selected, so the totals
            // after a reset count them again.
            ResetCounters();
            RaiseAddEventForOrphanedItems();
        }

        public IMemoryInformation GetMemoryInformation()
        {
            // Drive space is refreshed silently before each snapshot, and only the selected and
            // existing totals are passed on, not the freed total.
            _driveInfo.Space.Refresh(SpaceNotifyPolicy.Silent);
            return new MemoryInformation(_driveInfo, _selectedSize, _existingSize, 0);
        }

        #region events     

        private EventHandler<MemoryInformationEventArgs> _memoryInformationChanged;
        public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _memoryInformationChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _memoryInformationChanged -= value;
            }
        }

        #endregion

        #region SourceSelectionChanged

        public void OnSourceSelectionChanged(SelectionChangedEventArgs args)
        {
            this.Raise(_memoryInformationChanged, new MemoryInformationEventArgs(GetMemoryInformation(), true));

            // Fsds, in this context, is the only class that can be an IFsdsFile.
            MediaSelected(args.SelectedItems<IFsdsFileItem>());
            // Deselections are applied only after every selection in the same batch.
            MediaDeselected(args.DeselectedItem<IFsdsFileItem>());
        }

        private void ResetCounters()
        {
            _syncSet.Reset();
            _selectedSize = 0;
            _existingSize = 0;
            _freedSize = 0;
        }

        /// <summary>
        /// Treat items that we've unchecked since last sync as if they had been checked.  This helps after increasing 
        /// the limits to avoid the slowdown when updating the check boxes.
        /// </summary>
        private void RaiseAddEventForOrphanedItems()
        {
            // Orphaned destination items go through the normal selection path, which also raises
            // the memory event.
            SelectionChangedEventArgs args = new SelectionChangedEventArgs();
            args.ItemsSelected(_content.OrphanedMediaItems);
            OnSourceSelectionChanged(args);
        }

        /// <summary>
        /// Adds the file to the active sync set for iteration and file copying later.
        /// </summary>
        /// <param name="elementsToAdd"></param>
        private void MediaSelected<T>(IEnumerable<T> elementsToAdd)
            where T : IMediaItem
        {
            foreach (T managed in elementsToAdd)
            {
                // A null summary leaves every total untouched for this item.
                ISyncSetSizeSummary result = _syncSet.AddItem(managed);
                if (result == null) continue;

                long changeInTotal = result.TotalSizeIncrease;

                if (_content.IsMediaItemPresent(managed.Id as IntegerMediaId))
                {
                    _existingSize += changeInTotal;
                    // Freed bytes are paid back only when they cover the increase: freed 100 and
                    // increase 40 leave 60, while freed 30 and increase 40 leave freed at 30.
                    if (_freedSize >= changeInTotal)
                    {
                        _freedSize -= changeInTotal;
                    }
                }
                else
                {
                    _selectedSize += changeInTotal;
                }
            }
        }

        private void MediaDeselected<T>(IEnumerable<T> elementsToRemove)
            where T : IMediaItem
        {
            foreach (T managed in elementsToRemove)
            {
                long changeInTotal = _syncSet.RemoveItem(managed);
                if (_content.IsMediaItemPresent(managed.Id as IntegerMediaId))
                {
                    // The size moves only when the existing total covers it: existing 500 and
                    // removal 200 give existing 300 and freed 200, while with existing 100 nothing
                    // moves.
                    if (_existingSize >= changeInTotal)
                    {
                        _existingSize -= changeInTotal;
                        _freedSize += changeInTotal;
                    }
                }
                else
                {
                    // Items not on the destination only shrink the selected total.
                    _selectedSize -= changeInTotal;
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region SyncEventManager

        public void RegisterEventManager(SyncEventManager eventManager)
        {
        }

        #endregion

    }
}
