/*
 * Carries the state of one drag out of a media list: the source node pin, the media source, the
 * dragged items, a count of distinct files among them, and a predicate that tells a device drop
 * target whether the drop may run. A drop target reaches that predicate through the explicit
 * IDeviceDropData method.
 */
namespace CalneVio.Media.DragAndDrop {
    using CalneVio.Common.Handlers;
    using Torrora.Media;

    using System;
    using System.Collections.Generic;
    using Torrora.Media.Sync.SyncNodes;
    using CalneVio.Services.Device;

    public class DragSourceData : IDeviceDropData {
        public DragSourceData(uint sourceNodePin, MediaSource source, IEnumerable<IMediaItem> mediaItems, int itemCount, Func<IDevice,bool> canDrop) {
            this.SourceNodePin = sourceNodePin;
            this.Source = source;
            this.MediaItems = mediaItems;
            this.ItemCount = itemCount;
            this.CanDropExecute = canDrop;
        }

        #region properties
        public uint SourceNodePin { get; set; }
        public MediaSource Source { get; set; }
        public IEnumerable<IMediaItem> MediaItems { get; set; }
        public int ItemCount { get; private set; }
        public Func<IDevice, bool> CanDropExecute { get; private set; }
        #endregion

        #region IDeviceDropData Members

        /// <summary>
        /// Calls the delegate held in the property of the same name, so it throws
        /// NullReferenceException if that delegate is null.
        /// </summary>
        bool IDeviceDropData.CanDropExecute(IDevice device) {
            return CanDropExecute(device);
        }

        #endregion
    }
}
