/*
 * Pairs a desktop media item and path with a device media item and path; only DevicePath can be
 * reassigned.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncEngine
{
    public interface ISyncRelationship
    {
        IMediaItem DesktopMediaItem { get; }
        
        IMediaItem DeviceMediaItem { get;  }


        IFullPath DesktopPath { get;  }

        IFullPath DevicePath { get; set; }

        event EventHandler SyncMaskChanged;
    }
}
