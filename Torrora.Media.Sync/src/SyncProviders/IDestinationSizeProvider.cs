/*
 * Tracks destination memory use as the source selection changes. It reports the figures through
 * GetMemoryInformation and MemoryInformationChanged, and can be reset.
 */
using System;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using System.Runtime.CompilerServices;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IDestinationSizeProvider : ISyncSelectionListener, IDisposable, ISyncEventClient
  {
    IMemoryInformation GetMemoryInformation();

    void Reset();

    event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;
  }
}
