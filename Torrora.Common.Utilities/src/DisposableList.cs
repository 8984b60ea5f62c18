using System;
using System.Collections.Generic;

namespace Torrora.Common.Utilities
{
    /// <summary>A list that disposes every item it holds when it is disposed.</summary>
    public class DisposableList<T> : List<T>, IDisposable where T : IDisposable
    {
        public DisposableList()
        {
        }

        public DisposableList(IEnumerable<T> items) : base(items)
        {
        }

        public void Dispose()
        {
            foreach (T item in this)
            {
                if (item != null)
                {
                    item.Dispose();
                }
            }
            Clear();
        }
    }
}
