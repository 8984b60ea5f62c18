/*
 * Defines a Prism event whose payload pairs a set of file volumes with a device node.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Sync.SyncNodes;
using Microsoft.Practices.Prism.Events;

namespace Torrora.Media.Sync.SyncEngine
{
    public class CopiedToMissingMediaEvent : CompositePresentationEvent<CopiedToMissingMediaEventArgs>
    {
    }

    public class CopiedToMissingMediaEventArgs : EventArgs
    {
        public HashSet<IFileVolume> MissingVolumes { get; private set; }

        public IDeviceNode DeviceNode { get; private set; }

        /// <summary>
        /// Both values are stored as passed and have private setters, so the set itself is shared
        /// with the publisher.
        /// </summary>
        public CopiedToMissingMediaEventArgs(HashSet<IFileVolume> missingVolumes, IDeviceNode deviceNode)
        {
            MissingVolumes = missingVolumes;
            DeviceNode = deviceNode;
        }
    }
}
