/*
 * Source side of a sync: a collection of media selectors, a single Selector and the supported
 * media types.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface ISyncSourceProvider : IDisposable
  {
    IEnumerable<IMediaSelector> Selectors { get; }
    IMediaSelector Selector { get; }
    SupportedTypes SupportedTypes { get; }
  }
}
