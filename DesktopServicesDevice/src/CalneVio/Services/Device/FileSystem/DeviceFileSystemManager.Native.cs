/*
 * Coordinates device-wide locking of volume file access. LockFileSystem interrupts each shared
 * (interruptible) accessor and records its interrupt cookie on the volume, then hands out a fresh
 * object as the lock cookie. UnlockFileSystem accepts only that object and restores the
 * interrupted accessors. An accessor that reports invalidation is cleared from its volume slot.
 * All of this shared volume state is read and changed under _lock. The file also carries a small
 * access-mode getter, the hidden window field and a FILETIME conversion.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.FileSystem
{
    internal partial class DeviceFileSystemManager
    {
        /// <summary>
        /// Locks the device file system for a device operation: shared accessors are interrupted
        /// (and given back on unlock), and no new access is granted meanwhile. An exclusive accessor
        /// cannot be interrupted, so it refuses the lock.
        /// </summary>
        internal void LockFileSystem(ref object cookie)
        {
            lock (_lock)
            {
                // Both refusals are checked before anything is interrupted, so a failed lock
                // leaves every accessor untouched.
                if (_cookieFileSystemLock != null)
                {
                    throw new InvalidOperationException("Device filesystem currently locked");
                }

                foreach (DeviceVolume deviceVolume in _volumes.Values)
                {
                    if (deviceVolume.exclusiveFileSystem != null)
                    {
                        throw new InvalidOperationException("Exclusive file access given.");
                    }
                }

                foreach (DeviceVolume deviceVolume in _volumes.Values)
                {
                    // Volumes whose accessor is already interrupted (cookie set) are skipped, so
                    // an accessor is never interrupted twice.
                    if (deviceVolume.interruptibleFileSystem != null && deviceVolume.interruptCookie == null)
                    {
                        deviceVolume.interruptibleFileSystem.InterputAccess(out deviceVolume.interruptCookie);
                    }
                }

                // A new object per lock gives the cookie a unique identity, so only this lock's
                // holder can unlock.
                _cookieFileSystemLock = new object();
                cookie = _cookieFileSystemLock;
            }
        }

        internal void UnlockFileSystem(object cookie)
        {
            lock (_lock)
            {
                // Equals on a plain object compares references; a null or stale cookie throws and
                // leaves the lock in place.
                if (_cookieFileSystemLock == null || !_cookieFileSystemLock.Equals(cookie))
                {
                    throw new InvalidOperationException("Invalid filesystem lock cookie.");
                }

                _cookieFileSystemLock = null;

                // A snapshot of the values is iterated, so changes to _volumes during restoring do
                // not disturb the loop.
                foreach (DeviceVolume deviceVolume in new List<DeviceVolume>(_volumes.Values))
                {
                    if (deviceVolume.interruptibleFileSystem != null && deviceVolume.interruptCookie != null)
                    {
                        RestoreInterruptibleAccess(deviceVolume);
                    }
                }
            }
        }

        /// <summary>An accessor that was disposed (invalidated) gives its place on the volume up.</summary>
        private void FileSystemInterputEventHandler(IInterruptibleFileSystem sender, InterruptibleFileSystemEventData e)
        {
            // Only invalidation matters; other interrupt events are ignored.
            if (e.Event != InterruptibleFileSystemEventData.InterrputEvent.AccessInvalidated)
            {
                return;
            }

            lock (_lock)
            {
                foreach (DeviceVolume deviceVolume in _volumes.Values)
                {
                    // Clearing the cookie with the accessor keeps UnlockFileSystem from trying to
                    // restore an accessor that no longer exists.
                    if (deviceVolume.interruptibleFileSystem == sender)
                    {
                        deviceVolume.interruptibleFileSystem = null;
                        deviceVolume.interruptCookie = null;
                    }
                    if (deviceVolume.exclusiveFileSystem == sender)
                    {
                        deviceVolume.exclusiveFileSystem = null;
                    }
                }
            }
        }
    }

    internal partial class InterruptibleFileSystem
    {
        public MassStorageVolumeAccessMode AccessMode { get { return _accessMode; } }
    }
}

namespace CalneVio.Services.Device
{
    internal abstract partial class WindowsMessageHandler
    {
        private HiddenFormWindow m_hiddenWindow;
    }
}

namespace CalneVio.Services.Device.Events
{
    internal static class EventUtilities
    {
        /// <summary>The 64-bit value of a FILETIME (high part first).</summary>
        internal static long FILETIME_to_int64(_FILETIME time)
        {
            // For example, high 1 and low 0 give 4294967296.
            return ((long)time.dwHighDateTime << 32) | time.dwLowDateTime;
        }
    }
}
