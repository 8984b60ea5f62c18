/*
 * Implemented by parts that react to source selection changes.
 */
using System;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface ISyncSelectionListener : IDisposable
  {
    void OnSourceSelectionChanged( SelectionChangedEventArgs args );
  }
}
