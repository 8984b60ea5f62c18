using System;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Device;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Enumeration to determine when to raise
    /// the Space Changed Notifications.
    /// </summary>
    public enum SpaceNotifyPolicy
    {
        /// <summary>
        /// None never raises SpaceChanged, and Always raises it on every successful refresh.
        /// </summary>
        None,
        /// <summary>
        /// This raises SpaceChanged only when free space moves by more than the implementation's
        /// threshold.
        /// </summary>
        OnSignificantChange,
        Always,
        // Name the Documents feature (CalneVio.Documents) uses.
        Full = Always,
        // Names the media sync engine (Torrora.Media.Sync) uses.
        Silent = None, UpdateOnThreshold = OnSignificantChange, IndicateMediaDataShouldBeRecalculated = Always
    }

    /// <summary>
    /// Interface for space monitoring class for Desktop Platform Devices.
    /// </summary>
    public interface IDriveSpaceInfo
    {
        /// <summary>
        /// Called when space changed notifications are generated
        /// </summary>
        event EventHandler SpaceChanged;

        /// <summary>
        /// Returns the capacity in bytes of the disk.
        /// Capacity is updated when the class is created, and when 
        /// Refresh is called.
        /// </summary>
        long Capacity { get; }

        /// <summary>
        /// Returns the amount of free space in bytes on the disk.
        /// Free Space is updated when the class is created, and when 
        /// Refresh is called.  
        /// </summary>
        long Free { get; }

        /// <summary>
        /// Returns the cluster size in bytes of the volume.
        /// Cluster Size is updated when the class is created, and when 
        /// Refresh is called.  
        /// </summary>
        long ClusterSize { get; }

        /// <summary>
        /// This is a capacity that is never less than the configured internal capacity, for drives
        /// that report too small a size.
        /// </summary>
        long InternalCapacity { get;  }

        /// <summary>
        /// Updates free space, cluster size, and sparse throttling cutoff
        /// for the volume and its capcity.  Has to access disk
        /// for the information.
        /// </summary>
        /// <param name="policy">Determine when to notify clients on a space change.</param>
        void Refresh(SpaceNotifyPolicy policy);
    }
}
