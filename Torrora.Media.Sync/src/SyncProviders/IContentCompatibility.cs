/*
 * Tells whether a media item suits the destination's capability.
 */
using System;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IContentCompatibility : IDisposable
  {
    bool IsCompatible( IMediaItem item );

    ICapability Capability { get; }
  }
}
