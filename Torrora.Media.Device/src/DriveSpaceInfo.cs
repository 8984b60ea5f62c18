using System;

using Torrora.Media.Transport;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Threading;
using System.ComponentModel;

namespace Torrora.Media.Device
{
    /// <summary>
    /// This class reports information about disk space
    /// on a GallaVia drive or local PC file system.  It 
    /// keeps track of disk space and also offers an event
    /// for notification of space changes.
    /// 
    /// After construction, Capacity, ClusterSize, and Free
    /// are updated. Refresh can be called at any time to
    /// update free disk space.
    /// 
    /// When refresh is called, the SpaceChanged event may fire
    /// depending on the notify policy and on how much free disk
    /// space has changed.
    /// </summary>
    public class DriveSpaceInfo : IDriveSpaceInfo
    {
        private IFileVolume _volume;
        private readonly long _internalCapacity;


                 public event EventHandler SpaceChanged;

        private readonly object _refreshSpaceLock = new object();
        
        //Cluster information are not going to change
        private long _capacity;
        private long _cluster;

        private long _free;

        private long _lastUpdatedFreeSpace;

        /// <summary>
        /// The constructor reads the drive at once and throws if the volume is not ready in time.
        /// </summary>
        public DriveSpaceInfo(IFileVolume volume, long internalCapacity)
        {
            _volume = volume;
            _internalCapacity = internalCapacity;

            DetermineCapacity();
        }

        private void DetermineCapacity()
        {
            try
            {
                IFileSystemDriveSpace driveSpace;
                // Waits with back-off for the volume to become ready, giving up when the timer
                // expires.
                using (BackOffTimer tryDriveAvailibilityTimer = new BackOffTimer(500, 5))
                {

                    while (!_volume.IsReady() && !tryDriveAvailibilityTimer.Expired)
                    {
                        tryDriveAvailibilityTimer.Tick();
                    }

                    if (_volume.IsReady())
                    {
                        driveSpace = _volume.GetDriveSpace(DriveRefreshPolicy.None);
                        _cluster = driveSpace.BytesPerCluster;
                        _free = driveSpace.FreeBytes;
                        // The baseline for change detection starts at the first measured free
                        // space.
                        _lastUpdatedFreeSpace = _free;
                        _capacity = driveSpace.CapacityBytes;
                    }
                    else
                    {
                        throw new DriveNotReadyException();
                    }
                }
            }
            catch (Win32Exception ex)
            {
                // This should never happen since drive info doesn't get updated until the device is ready
                // and remains ready until the device object is shut down
                throw new DriveSpaceAccessException(DriveSpaceStatusMessage.RefreshSpaceFailure, "Unable to update disk space properties", ex);
            }
        }

        public long Capacity
        {
            get
            {
                return _capacity;
            }
        }

        /// <summary>
        /// Workaround for Kodiak, which presents the OTP memory size as its drive capacity. 
        /// </summary>
        public long InternalCapacity
        {
            get
            {
                // The larger of the reported capacity and the given internal capacity is returned,
                // so a small reported size is replaced.
                return _capacity > _internalCapacity ? _capacity : _internalCapacity;
            }
        }

        public long Free
        {
            get
            {
                return _free;
            }
        }

        public long ClusterSize
        {
            get
            {
                return _cluster;
            }
        }

        /// <summary>
        /// If the volume is not ready or the read fails, Free keeps its old value and no event
        /// fires.
        /// </summary>
        public void Refresh(SpaceNotifyPolicy notifyPolicy)
        {
            bool raiseNotifyEvent = notifyPolicy == SpaceNotifyPolicy.Always;

            // serialize poll requests so we don't asynchronously update/fire on top of another thread
            // regardless, the volume usually serializes these requests to BB, but we want to be safe
            // in case volume does not behave as expected
            lock (_refreshSpaceLock)
            {
                IFileSystemDriveSpace driveSpace = null;
                try
                {
                    if (_volume.IsReady())
                    {
                        driveSpace = _volume.GetDriveSpace(DriveRefreshPolicy.None);
                    }
                }
                catch (Win32Exception)
                {
                    // If we can't get any information, stop doing stuff later.
                    return;
                }
                catch (DriveNotReadyException)
                {
                    // If we can't get any information, stop doing stuff later.
                    return;
                }

                if (driveSpace != null)
                {
                    // Always update the free space, the difference is if the whole class raises an event.
                    _free = driveSpace.FreeBytes;

                    if (notifyPolicy == SpaceNotifyPolicy.OnSignificantChange)
                    {
                        // See how much the free space changed.
                        long absChange = Math.Abs(_free - _lastUpdatedFreeSpace);
                        // OnSignificantChange fires only when free space moves by more than 50 KB,
                        // 51200 bytes, from the last reported value.
                        if (absChange > 50 * 1024)
                        {
                            raiseNotifyEvent = true;
                        }
                    }
                }

                // remember the free space that the event reports, so later
                // significant changes are measured against it.
                if (raiseNotifyEvent)
                {
                    // The baseline moves only when an event fires, so small changes add up until
                    // they pass the threshold.
                    _lastUpdatedFreeSpace = _free;
                }
            }

            if (raiseNotifyEvent)
            {
                // The event is raised outside the lock so that handlers calling Refresh cannot
                // deadlock.
                Eventer.Raise(this, SpaceChanged);
            }
        }
    }
}
