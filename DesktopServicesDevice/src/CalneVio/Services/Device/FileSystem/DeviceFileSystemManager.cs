using System;
using System.Collections.Generic;

using Torrora.Common.Filesystem;
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Logging;

namespace CalneVio.Services.Device.FileSystem
{
    /// <summary>
    /// Manages device volume access
    /// </summary>
    /// <remarks>
    /// <para>
    /// A device volume is also known as a device partition.  The device manager uses the 
    /// device file system manager to manage access to device file systems by volume.
    /// </para>
    /// </remarks>
    internal partial class DeviceFileSystemManager
    {
        /// <summary>
        /// Class holding state for a DeviceVolume supporting multiple accessors
        /// </summary>
        /// <remarks>
        /// <para>
        ///	Device volumes that are part of the MassStorageVolumes collection can be marked for
        /// access.  This marking may include a device interrupt for the benefit of other
        /// accessors such as the desktop sync application.
        /// </para>
        /// <para>
        /// If a volume is marked interruptible then other accessors may interrupt its access.  The 
        /// interruptible file system access is represented by the 
        /// interruptibleFileSystem member.
        /// </para>
        /// <para>
        /// Upon interrupt the device volume becomes referenced by the exclusiveFileSystem member.
        /// </para>
        /// <para>
        /// The device interrupt cookie is stored by the interruptCookie member.
        /// </para>
        /// </remarks>
        private class DeviceVolume
        {
            /// <summary>
            /// The volume this entry tracks. It is also the entry's key in _volumes.
            /// </summary>
            public CalneVio.Services.Device.Storage.IMassStorageVolume volume;
            /// <summary>
            /// InterputAccess sets this when shared access is interrupted. ReturnAccess or
            /// ReturnAccessFailed receives it back. While it is not null, a further exclusive
            /// request for the volume is refused.
            /// </summary>
            public object interruptCookie;
            /// <summary>
            /// At most one shared accessor per volume. It stays set while interrupted so that
            /// RestoreInterruptibleAccess can give access back to the same object.
            /// </summary>
            public InterruptibleFileSystem interruptibleFileSystem;
            /// <summary>
            /// While set, both shared and further exclusive requests for this volume throw.
            /// </summary>
            public InterruptibleFileSystem exclusiveFileSystem;
        }

        /// <summary>
        /// Interruptible device volumes for the manager
        /// </summary>
        /// <remarks>
        /// <para>
        /// Once a volume has been accessed it will be tracked prior to shutdown and release.
        /// </para>
        /// </remarks>
        private Dictionary<IMassStorageVolume, DeviceVolume> _volumes;

        /// <summary>
        /// Device associated with the file system manager
        /// </summary>
        IDeviceInternal _device;

        /// <summary>
        /// Guards _volumes and the fields of every DeviceVolume. Monitor locks are re-entrant, so
        /// the private request methods can lock again while RequestVolumeAccess holds it.
        /// </summary>
        object _lock;
        bool _isLocked;
        /// <summary>
        /// While this is not null, every RequestVolumeAccess call throws InvalidOperationException
        /// before any volume is looked at.
        /// </summary>
        object _cookieFileSystemLock;

        /// <summary>
        /// Entries are added to _volumes on the first request for each volume, so the dictionary
        /// starts empty.
        /// </summary>
        public DeviceFileSystemManager(IDeviceInternal device)
        {
            _device = device;
            _volumes = new Dictionary<IMassStorageVolume, DeviceVolume>();
            _lock = new object();
        }

        /// <summary>
        /// Request volume access from the device
        /// </summary>
        /// <remarks>
        /// <para>
        ///	Data &amp; file system operations on the device are performed via the device 
        /// communication protocol over a secure data communication channel.  The device 
        /// file system library provides a blocking API to the consumer of the IDevice 
        /// interface.
        /// </para>
        /// </remarks>
        public IFileSystem RequestVolumeAccessDepreciated(
            IDeviceServiceValidator serviceValidator,
            IMassStorageVolume volume)
        {
            // The returned file system uses a new InterruptibleServiceValidator and is not
            // recorded in _volumes. Exclusive requests therefore never interrupt it.
            IFileSystem fileSystem =
                FileSystemService.CreateFileSystemAccess(
                    _device,
                    new InterruptibleServiceValidator(),
                    volume);

            return fileSystem;
        }

        /// <summary>
        /// Request interruptible access to a device mass storage volume
        /// </summary>
        /// <remarks>
        /// <para>
        ///	Data &amp; file system operations on the device are performed via the device 
        /// communication protocol over a secure data communication channel.  The device 
        /// file system library provides a blocking API to the consumer of the IDevice 
        /// interface.
        /// </para>
        /// </remarks>
        public IFileSystem RequestVolumeAccess(
            IDeviceServiceValidator serviceValidator,
            IMassStorageVolume volume,
            MassStorageVolumeAccessMode volumeAccessMode,
            InterruptibleFileSystem.Mode mode)
        {
            DeviceVolume deviceVolume = null;

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestVolumeAccess:{0}] " +
                "Device volume access requested.  Volume: {1} AccessMode: {2} InterruptMode: {3}.",
                    _device, volume, volumeAccessMode, mode);

            // The lookup, the entry creation and the grant all run under _lock. Two requests for
            // the same volume cannot both find no entry or both be granted shared access.
            lock (_lock)
            {
                if (_cookieFileSystemLock != null)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestVolumeAccess:{0}] " +
                        "Device filesystem currently locked", _device);
                    throw new InvalidOperationException("Device filesystem currently locked");
                }

                // Verify the volume exists
                bool volumeFound = false;
                // Only volumes in the device's current collection are accepted. The match uses
                // Equals, and the later dictionary lookup uses the same equality.
                IMassStorageVolumes volumes = _device.MassStorageVolumes;
                foreach (IMassStorageVolume vol in volumes)
                {
                    if (vol.Equals(volume))
                    {
                        volumeFound = true;
                        break;
                    }
                }

                if (!volumeFound)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestVolumeAccess:{0}] " +
                        "Input volume does not belong to the device.  Volume: {1}.", _device, volume);
                    throw new ArgumentException("Volume does not belong to the device");
                }

                // The entry stays in _volumes even when the grant below throws, and later requests
                // reuse it.
                if (!_volumes.TryGetValue(volume, out deviceVolume))
                {
                    deviceVolume = new DeviceVolume();
                    deviceVolume.volume = volume;
                    _volumes.Add(volume, deviceVolume);
                }

                // Any mode other than Exclusive is served as interruptible access.
                if (mode == InterruptibleFileSystem.Mode.Exclusive)
                {
                    return RequestExclusiveVolumeAccess(serviceValidator, deviceVolume, volumeAccessMode);
                }
                else
                {
                    return RequestInterruptibleVolumeAccess(serviceValidator, deviceVolume, volumeAccessMode);
                }
            }
        }

        /// <summary>
        /// Acquire an interruptible file system on the device
        /// </summary>
        /// <remarks>
        /// <para>
        /// InterruptibleFileSystem objects may only be constructed for volumes managed by
        /// the DeviceFileSystemManager.
        /// </para>
        /// </remarks>
        private IFileSystem RequestInterruptibleVolumeAccess(
            IDeviceServiceValidator serviceValidator,
            DeviceVolume deviceVolume,
            MassStorageVolumeAccessMode mode)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestInterruptibleVolumeAccess:{0}] " +
                "Interruptible filesystem requested.  Volume: {1} Mode:{2}.", _device, deviceVolume.volume, mode);

            lock (_lock)
            {
                // Shared access checks IsValid here. The exclusive path passes the caller's
                // validator on to CreateFileSystemAccess instead.
                if (serviceValidator.IsValid == false)
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestInterruptibleVolumeAccess:{0}] " +
                        "Service validation failed.", _device);
                    throw new InvalidOperationException("Service validation failed.");
                }

                // Only Read and ReadWrite are accepted. Any other value throws ArgumentException
                // before the mount state is touched.
                switch (mode)
                {
                    case MassStorageVolumeAccessMode.Read:
                    case MassStorageVolumeAccessMode.ReadWrite:

                        // Shared access is not queued behind exclusive access. It is refused
                        // outright.
                        if (deviceVolume.exclusiveFileSystem != null)
                        {
                            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestInterruptibleVolumeAccess:{0}] " +
                                "Exclusive file access already given.", _device);
                            throw new InvalidOperationException("Exclusive file access already given.");
                        }

                        // A second shared request throws rather than receiving the existing
                        // object.
                        if (deviceVolume.interruptibleFileSystem != null)
                        {
                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestInterruptibleVolumeAccess:{0}] " +
                                "Interruptible file access already given.", _device);
                            throw new InvalidOperationException("Interruptible file access already given.");
                        }

                        // The mount state changes before the file system is created. A mount or
                        // unmount failure therefore leaves interruptibleFileSystem null, and the
                        // volume can be requested again.
                        UpdateMountedState(deviceVolume, mode);

                        // The inner file system gets its own InterruptibleServiceValidator, not
                        // the caller's.
                        deviceVolume.interruptibleFileSystem =
                            new InterruptibleFileSystem(
                                _device,
                                deviceVolume.volume,
                                FileSystemService.CreateFileSystemAccess(
                                    _device,
                                    new InterruptibleServiceValidator(),
                                    deviceVolume.volume,
                                    mode),
                                mode,
                                InterruptibleFileSystem.Mode.Interruptible);

                        deviceVolume.interruptibleFileSystem.FileSystemInterrputEvent +=
                            FileSystemInterputEventHandler;

                        return deviceVolume.interruptibleFileSystem;

                    default:
                        LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestInterruptibleVolumeAccess:{0}] " +
                          "Invalid mode requested.  Mode: {1}", _device, mode);
                        throw new ArgumentException("Invalid mode specified");
                }
            }
        }

        /// <summary>
        /// Acquire an exclusive file system on the device
        /// </summary>
        /// <remarks>
        /// <para>
        /// ExclusiveFileSystem objects may only be constructed for volumes managed by
        /// the DeviceFileSystemManager.
        /// </para>
        /// <para>
        /// All other device file system access must be interrupted before an
        /// exclusive file system may be serviced.
        /// </para>
        /// </remarks>
        private IFileSystem RequestExclusiveVolumeAccess(
            IDeviceServiceValidator serviceValidator,
            DeviceVolume deviceVolume,
            MassStorageVolumeAccessMode mode)
        {
            Exception ex = null;

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestExclusiveVolumeAccess:{0}] " +
                "Exclusive filesystem requested.  Volume: {1} Mode:{2}.", _device, deviceVolume.volume, mode);

            lock (_lock)
            {
                switch (mode)
                {
                    case MassStorageVolumeAccessMode.Read:
                    case MassStorageVolumeAccessMode.ReadWrite:

                        // A pending interruptCookie counts as exclusive use. This covers the time
                        // between an interrupt and its return.
                        if (deviceVolume.exclusiveFileSystem != null ||
                            deviceVolume.interruptCookie != null)
                        {
                            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestExclusiveVolumeAccess:{0}] " +
                                "Exclusive file access already given.", _device);
                            throw new InvalidOperationException("Exclusive file access already given.");
                        }

                        if (deviceVolume.interruptibleFileSystem != null)
                        {
                            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestExclusiveVolumeAccess:{0}] " +
                                "Interrupting filesystem access on volume: {1}.", _device, deviceVolume.volume);

                            // The shared accessor is interrupted before the mount state is
                            // switched under it. The cookie written here is what
                            // RestoreInterruptibleAccess later passes back.
                            deviceVolume.interruptibleFileSystem.InterputAccess(out deviceVolume.interruptCookie);
                        }

                        // If the mount change fails, shared access is given back before the
                        // exception propagates. The volume is then not left interrupted with no
                        // exclusive owner.
                        try
                        {
                            UpdateMountedState(deviceVolume, mode);
                        }
                        catch (Exception e)
                        {
                            ex = e;

                            if (deviceVolume.interruptibleFileSystem != null)
                            {
                                RestoreInterruptibleAccess(deviceVolume);
                            }

                            throw ex;
                        }

                        // Unlike the shared path, the caller's serviceValidator is passed to the
                        // inner file system.
                        try
                        {
                            deviceVolume.exclusiveFileSystem =
                                    new InterruptibleFileSystem(
                                            _device,
                                            deviceVolume.volume,
                                            FileSystemService.CreateFileSystemAccess(
                                              _device,
                                              serviceValidator,
                                              deviceVolume.volume,
                                              mode),
                                            mode,
                                            InterruptibleFileSystem.Mode.Exclusive);
                        }
                        catch (Exception)
                        {
                            if (deviceVolume.interruptibleFileSystem != null)
                            {
                                RestoreInterruptibleAccess(deviceVolume);
                            }

                            throw;
                        }


                        deviceVolume.exclusiveFileSystem.FileSystemInterrputEvent +=
                            FileSystemInterputEventHandler;

                        return deviceVolume.exclusiveFileSystem;

                    default:
                        LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RequestExclusiveVolumeAccess:{0}] " +
                            "Invalid mode requested.  Mode: {1}", _device, mode);
                        throw new ArgumentException("Invalid mode specified");
                }
            }
        }

        /// <summary>
        /// Configure device volume mounted state for the given access mode
        /// </summary>
        private void UpdateMountedState(DeviceVolume deviceVolume, MassStorageVolumeAccessMode mode)
        {
            // returnMountedState is always true, so the ReadWrite branch acts whenever the volume
            // is mounted.
            bool returnMountedState = true;
            Exception ex = null;
            Exception lastException = null;

            // Read enables mass storage when the volume is not mounted. ReadWrite disables it when
            // the volume is mounted. A volume already in the wanted state, or any other mode,
            // causes no device call.
            if (mode == MassStorageVolumeAccessMode.Read)
            {
                if (!deviceVolume.volume.IsMounted)
                {
                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::UpdateMountedState:{0}] " +
                        "Volume mount required.", _device);
                    try
                    {
                        _device.EnableVolumeMassStorage(deviceVolume.volume, true);
                    }
                    catch (Exception e)
                    {
                        lastException = e;
                        LogService.Logger.Error(string.Format("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::UpdateMountedState:{0}] " +
                            "Volume mount failed.", _device), lastException);
                        // The failure is logged here and rethrown. Callers decide whether shared
                        // access has to be given back.
                        throw lastException;
                    }
                }
            }
            else if (mode == MassStorageVolumeAccessMode.ReadWrite)
            {
                if (deviceVolume.volume.IsMounted == returnMountedState)
                {
                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::UpdateMountedState:{0}] " + 
                        "Volume unmount required.", _device);
                    try
                    {
                        LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::UpdateMountedState:{0}] " +
                          "Volume unmount required.", _device);
                        _device.EnableVolumeMassStorage(deviceVolume.volume, false);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        LogService.Logger.Error(string.Format("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::UpdateMountedState:{0}] " +
                            "Volume unmount failed.", _device), ex);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Return interruptible access to a device volume
        /// </summary>
        ///  <remarks>
        /// <para>
        /// Interruptible FileSystem objects are 'request access' objects.  Whenever they are
        /// queued for the FileSystemService access to the underlying file system is provided if
        /// the file system service has the device file system.
        /// </para>
        /// </remarks>
        private void RestoreInterruptibleAccess(DeviceVolume deviceVolume)
        {
            InterruptibleFileSystem interruptibleFileSystem = null;
            Exception ex = null;
            IFileSystem fileSystem = null;

            // Requires deviceVolume.interruptibleFileSystem to be non-null; it is dereferenced for
            // logging before the try.
            interruptibleFileSystem = deviceVolume.interruptibleFileSystem;

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RestoreInterruptibleAccess:{0}] " +
                "Returning interruptible access. Volume: {1}.", _device, interruptibleFileSystem.Volume);

            // Whether the return succeeds or fails, the finally block clears interruptCookie,
            // which lets a later exclusive request through.
            try
            {
                // The mount state is switched back to the shared accessor's own access mode before
                // a new inner file system is created for it.
                UpdateMountedState(deviceVolume, interruptibleFileSystem.AccessMode);

                fileSystem = FileSystemService.CreateFileSystemAccess(
                                _device,
                                new InterruptibleServiceValidator(),
                                interruptibleFileSystem.Volume,
                                interruptibleFileSystem.AccessMode);

                // The cookie must be the one InterputAccess filled in for this accessor.
                interruptibleFileSystem.ReturnAccess(deviceVolume.interruptCookie, fileSystem);
            }
            catch (Exception e)
            {
                ex = e;
                LogService.Logger.Error(string.Format(
                    "[Torrora::Desktop::Services::Device::FileSystem::DeviceFileSystemManager::RestoreInterruptibleAccess:{0}] " +
                    "RestoreInterruptibleAccess failed. Volume: {1}.", _device, interruptibleFileSystem.Volume), ex);

                // For safe measure, as soon as we can't grant back access
                // we need to invalidate the entry.  The DeviceVolume is marked
                //  invalid by virtue of having no interruptible file system planned 
                //  to request access (see below finally block).

                deviceVolume.interruptibleFileSystem.ReturnAccessFailed(deviceVolume.interruptCookie);
                // Clearing the member lets the next shared request for this volume through,
                // instead of failing as already given.
                deviceVolume.interruptibleFileSystem = null;
            }
            finally
            {
                //Note: we do not invalidate the interruptible access member
                //because on subsequent failures to re-acquire access we do 
                // not wish to provide an error for the consumer.  This is 
                // applicable when two or more different consumers wish to
                // acquire the same device volume access.

                deviceVolume.interruptCookie = null;
            }
        }
    }
}
