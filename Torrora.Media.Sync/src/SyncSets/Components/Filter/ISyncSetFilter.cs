/*
 * Maps each added or removed item to a sequence of items; Clone and GetEmptyCopy duplicate the
 * filter.
 */
using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncSets.Components.Filter
{
  public interface ISyncSetFilter<T> where T : IMediaItem
  {
    IEnumerable<T> ApplyOnAddition( T item );
    IEnumerable<T> ApplyOnRemoval( T item );

    void Reset();

    ISyncSetFilter<T> Clone();
    ISyncSetFilter<T> GetEmptyCopy();
  }
}
