/*
 * Keeps at most one waiting work item: each Add the filter accepts overwrites it, and Next hands
 * it out once and then clears it. The filter compares new work with the item last handed out, not
 * with the one waiting.
 */
using System.Collections.Generic;

using Torrora.Common.Utilities;

namespace CalneVio.Services.Tasks.Runner
{
    public class MostRecentOnlyWorkCollection : IWorkCollection
    {
        private readonly object _itemLock = new object();
        private IWork _item;
        private IWork _lastItemRetreived;
        private readonly IMostRecentWorkFilter _workFilter;

        public MostRecentOnlyWorkCollection()
            : this(new MostRecentWorkDefaultFilter())
        {
        }

        public MostRecentOnlyWorkCollection(IMostRecentWorkFilter workFilter)
        {
            _workFilter = workFilter;
        }

        #region IWorkCollection Members

        public virtual void Add(IWork work)
        {
            lock (_itemLock)
            {
                if (_workFilter.TryProcessNextWork(_lastItemRetreived, work))
                {
                    _item = work;
                }
            }
        }

        /// <summary>
        /// As an iterator, this body runs only when enumeration starts, so the item is taken and
        /// cleared then, not when Next is called.
        /// </summary>
        public IEnumerable<IWork> Next()
        {
            IWork workItem;
            lock (_itemLock)
            {
                // Null is recorded here when nothing waited.
                workItem = _lastItemRetreived = _item;
                _item = null;
            }
            if (workItem != null)
            {
                yield return workItem;
            }
        }

        public int Count
        {
            get
            {
                lock (_itemLock)
                {
                    return _item == null ? 0 : 1;
                }
            }
        }

        #endregion
    }
}
