/*
 * Buffers added media items and lists and hands them to a callback in batches. Add appends to two
 * buffers and then asks the derived class's IsTimeToNotify whether to fire. Notify passes copies
 * of both buffers to the callback, clears them and restarts the clock in _lastSaveTime. One
 * subclass fires on a growing time delay with an optional first chunk size, and the other fires on
 * an item count or on any pending list. Flush sends whatever remains with the flush flag set.
 */
namespace Torrora.Media
{
    using System;
    using System.Collections.Generic;

    using Torrora.Common.Utilities;

    public abstract class AddedItemsNotifier<TItem, TList>
        where TItem : class, IMediaItem
        where TList : class, IMediaItemProvider
    {
        protected readonly IList<TItem> _addedItems;

        protected readonly IList<TList> _addedLists;

        private readonly Action<IEnumerable<TItem>, IEnumerable<TList>, bool> _notifyCall;

        protected DateTime _lastSaveTime;

        #region Constructors

        internal AddedItemsNotifier(Action<IEnumerable<TItem>, IEnumerable<TList>, bool> notifyCall)
        {
            _notifyCall = notifyCall;
            _addedLists = new List<TList>();
            _addedItems = new List<TItem>();
            _lastSaveTime = DateTime.Now;
            this.AllowNewNotifications = true;
        }

        #endregion

        #region Properties

        public bool AllowNewNotifications { get; set; }

        #endregion

        #region Public Methods and Operators

        public void Add(TItem item, TList list, Action beforeNotifyAction = null)
        {
            // While notifications are disabled, the item and list are dropped, not held for later.
            if (!AllowNewNotifications) { return;  }

            if (item != null)
            {
                _addedItems.Add(item);
            }

            if (list != null)
            {
                _addedLists.Add(list);
            }

            // The threshold is checked only here, so with no further Add calls nothing is sent
            // until ForceNotify or Flush runs.
            NotifyOnThreshold(beforeNotifyAction);
        }

        public void ForceNotify()
        {
            // Fires even when both buffers are empty, with the flush flag false.
            Notify();
        }

        public virtual void Flush()
        {
            if (_addedItems.Count > 0 || _addedLists.Count > 0)
            {
                Notify(true);
            }
        }

        #endregion

        #region Methods

        protected abstract bool IsTimeToNotify();

        #endregion

        #region Methods

        private void NotifyOnThreshold(Action beforeNotifyAction)
        {
            if (this.IsTimeToNotify())
            {
                if (beforeNotifyAction != null)
                {
                    beforeNotifyAction();
                }
                Notify();
            }
        }

        private void Notify(bool isFlush = false)
        {
            // The callback receives copies, so clearing the buffers afterwards does not affect
            // what it got; if the callback throws, the buffers and the clock are left as they
            // were.
            _notifyCall(new List<TItem>(_addedItems), new List<TList>(_addedLists), isFlush);
            _addedItems.Clear();
            _addedLists.Clear();
            _lastSaveTime = DateTime.Now;
        }
        #endregion
    }

    public class AddedItemsNotifierByDelay<TItem, TList> : AddedItemsNotifier<TItem, TList>
        where TItem : class, IMediaItem
        where TList : class, IMediaItemProvider
    {
        private readonly int _initialDelayInMs;

        private int _currentDelayInMs;

        private int _initialChunkSize;

        #region Constructors

        public AddedItemsNotifierByDelay(
            Action<IEnumerable<TItem>, IEnumerable<TList>, bool> notifyCall,
            int initialDelayInMs,
            int initialChunkSize = 0)
            : base(notifyCall)
        {
            Torrora.Common.Utilities.Validate.ParamNonNegative(initialChunkSize, "initialChunkSize");
            _initialDelayInMs = initialDelayInMs;
            _currentDelayInMs = initialDelayInMs;
            _initialChunkSize = initialChunkSize;
        }

        #endregion

        #region Public Methods and Operators

        public override void Flush()
        {
            base.Flush();
            // The delay goes back to its starting value after a flush, but an initial chunk size
            // that was already used up is not restored.
            _currentDelayInMs = _initialDelayInMs;
        }

        #endregion

        #region Methods

        protected override bool IsTimeToNotify()
        {
            // Counts only items, not lists: with a chunk size of 50, the first batch goes out at
            // the 50th item whatever the elapsed time, and then this check is switched off for
            // good.
            if (_initialChunkSize != 0 && _addedItems.Count >= _initialChunkSize)
            {
                _initialChunkSize = 0; // Once we received the initial chunk we don't want to receive more chunks
                return true;
            }

            if ((DateTime.Now - _lastSaveTime).TotalMilliseconds >= _currentDelayInMs)
            {
                const int MaxWaitTimeInWarmUp = 32000;
                // Doubling stops once the delay exceeds 32000 ms: starting from 1000 it runs 2000,
                // 4000, 8000, 16000, 32000, then 64000, and stays there.
                if (_currentDelayInMs <= MaxWaitTimeInWarmUp)
                {
                    _currentDelayInMs = _currentDelayInMs * 2;
                }
                return true;
            }
            return false;
        }
        #endregion
    }

    public class AddedItemsNotifierByCount<TItem, TList> : AddedItemsNotifier<TItem, TList>
        where TItem : class, IMediaItem
        where TList : class, IMediaItemProvider
    {
        private const int AddedItemsNotifyThreshold = 10;

        #region Constructors

        public AddedItemsNotifierByCount(Action<IEnumerable<TItem>, IEnumerable<TList>, bool> notifyCall)
            : base(notifyCall)
        {
        }

        #endregion

        #region Methods

        protected override bool IsTimeToNotify()
        {
            // Fires on the eleventh buffered item, since the test is strictly greater than 10, or
            // as soon as any list is buffered.
            return _addedItems.Count > AddedItemsNotifyThreshold || _addedLists.Count > 0;
        }
        #endregion
    }
}
