/*
 * Enumerable set of media items with a count and a total Size. Add and Remove return a long, and
 * items' sizes can be read or tried.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncSets.Components
{
  public interface ISyncSetItems<T> : IEnumerable<T> where T : IMediaItem
  {
    long Add( T key );
    long Remove( T key );
    void Clear();

    Int32 Count { get; }
    Int64 Size { get; }

    long SizeOf( T item );

    bool TryGetSizeOf( T item, out long value );

    ISyncSetItems<T> Clone();
    ISyncSetItems<T> EmptySet();
  }
}
