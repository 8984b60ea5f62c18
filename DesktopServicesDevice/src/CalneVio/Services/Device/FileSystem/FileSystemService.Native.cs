/*
 * Gives a device's file access and its mass-storage switching. Connect takes the device's
 * file-access connection once and reads the device properties. The encryption and content-store
 * properties depend on those properties, and throw until the first Connect. Disconnect drops the
 * connection but leaves the properties block in place; the next Connect frees it. The static
 * factories build the file system of a volume over the file-transfer channel.
 */
using System;
using Torrora.Common.Filesystem;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.FileSystem
{
    /// <summary>
    /// FileSystemService over the device's file access (device_file_access): the connection is the
    /// device's shared file-transfer connection, and the device's properties give the encryption
    /// states and whether it has a content store.
    /// </summary>
    internal unsafe partial class FileSystemService
    {
        public virtual void Connect()
        {
            // Connect and Disconnect are serialized on m_lockConnection; a second Connect while
            // connected does nothing.
            lock (m_lockConnection)
            {
                if (m_fileAccess != null)
                {
                    return;
                }

                // This service is passed as the requester, and Disconnect releases the connection
                // with the same object.
                m_fileAccess = m_device.RequestFileAccessChannelConnection(this);

                if (m_deviceProperties != null)
                {
                    // A properties block from an earlier connection is freed before it is
                    // replaced.
                    global::Module1.delete((void*)m_deviceProperties);
                }
                m_deviceProperties = m_fileAccess->GetDeviceProperties();
            }
        }

        public virtual void Disconnect()
        {
            lock (m_lockConnection)
            {
                if (m_fileAccess == null)
                {
                    return;
                }

                // The pointer is cleared before the connection is released.
                m_fileAccess = null;
                m_device.ReleaseFileAccessChannelConnection(this);
            }
        }

        private global::device_file_access.device_properties* Properties
        {
            get
            {
                // The block is null only before the first Connect; that case throws
                // ConnectionLost.
                if (m_deviceProperties == null)
                {
                    throw new DeviceConnectionException("File system service not connected", DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
                }
                return m_deviceProperties;
            }
        }

        public virtual EncryptionState EncryptionMode
        {
            // Any nonzero flag counts as encrypted.
            get { return Properties->contentProtection != 0 ? EncryptionState.Encrypted : EncryptionState.NotEncrypted; }
        }

        public virtual EncryptionState MediaEncryptionMode
        {
            get { return Properties->mediaEncryption != 0 ? EncryptionState.Encrypted : EncryptionState.NotEncrypted; }
        }

        public virtual bool HasContentStoreVolume
        {
            get { return Properties->contentStore != 0; }
        }

        /// <summary>The native volume of a volume type: the media card, or the internal store.</summary>
        internal static int ToNativeVolumeType(MassStorageVolumeType type)
        {
            // ExternalStore gives 2, and every other type gives 1.
            return type == MassStorageVolumeType.ExternalStore ? 2 : 1;
        }

        /// <summary>
        /// Presents (or withdraws) the volume as a USB drive. While file transfer uses the device
        /// that is refused (MtpActive) unless forced.
        /// </summary>
        private void InternalEnableUsbMassStorage(MassStorageVolumeType type, bool enable, bool force)
        {
            // Only enabling is checked; disabling always goes through, and force skips the in-use
            // check.
            if (enable && !force && m_device.FileAccessInUse)
            {
                throw new FileSystemException(string.Format("[{0}] Mtp active", m_device.Uid), FileSystemErrorCode.OperationFailed, FileSystemDetailedErrorCode.MtpActive);
            }

            desktop_device_connection.IDevice.dcerror result = m_device.RawDevice->EnableMassStorage(ToNativeVolumeType(type), enable);

            // NOT_SUPPORTED maps to the not-supported detail, and any other failure to
            // CommunicationError. The main code follows the direction of the switch.
            if (result != desktop_device_connection.IDevice.dcerror.DC_RESULT_OK)
            {
                throw new FileSystemException(string.Format("[{0}] Mass storage switch failed: {1}", m_device.Uid, result),
                    enable ? FileSystemErrorCode.EnableUsbMassStorageFailed : FileSystemErrorCode.DisableUsbMassStorageFailed,
                    result == desktop_device_connection.IDevice.dcerror.DC_RESULT_NOT_SUPPORTED ? FileSystemDetailedErrorCode.VolumeErrorUsbMassStorageNotSupported : FileSystemDetailedErrorCode.CommunicationError);
            }

            // Volumes are refreshed only after a successful switch.
            m_device.UpdateVolumes();
        }

        internal static IFileSystem CreateFileSystemAccess(IDeviceInternal device, IDeviceServiceValidator validator, IMassStorageVolume volume)
        {
            // Access defaults to ReadWrite.
            return CreateFileSystemAccess(device, validator, volume, MassStorageVolumeAccessMode.ReadWrite);
        }

        /// <summary>The device file system of a volume, reached over the file-transfer channel.</summary>
        internal static IFileSystem CreateFileSystemAccess(IDeviceInternal device, IDeviceServiceValidator validator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            // The device must be a DeviceInternal and the volume a MassStorageVolume, or the casts
            // throw InvalidCastException.
            return new DftpFileSystem(new DftpFileSystemInternal(validator, (DeviceInternal)device, (MassStorageVolume)volume, mode));
        }
    }
}
