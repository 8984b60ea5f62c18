using Torrora.Common.Filesystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.FileSystem
{
    /// <summary>
    /// Error codes used by this Service.
    /// </summary>
    public enum FileSystemErrorCode
    {
        /// <summary>
        /// None is zero and means no error, so default(FileSystemErrorCode) is the success state.
        /// </summary>
        None,
        FileNotFound,                   // filename not found
        /// <summary>
        /// This is the coarse code. The reason behind a mass storage enable failure is reported
        /// separately, as a FileSystemDetailedErrorCode.
        /// </summary>
        EnableUsbMassStorageFailed,     // enabling mass storage failed
        DisableUsbMassStorageFailed,    // disabling mass storage failed
        // Names the callers use.
        OperationFailed,
        PathNotFound = FileNotFound
    };

    /// <summary>
    /// Supplemental error codes retrieved from getLastOperationStatus call.
    /// </summary>
    public enum FileSystemDetailedErrorCode
    {
        /// <summary>
        /// None is zero, so a volume whose EnableErrorCode was never set reports no detailed error.
        /// </summary>
        None,
        /// <summary>
        /// The values are implicit and follow declaration order across the blank-line groups.
        /// Inserting a member anywhere renumbers every later code.
        /// </summary>
        VolumeErrorUsbMassStorageNotSupported,      // enabling mass storage failed, not supported by device
        VolumeErrorAuthenticationFailed,            // authentication required but not provided or incorrect
        VolumeErrorUsbMassStorageDisabled,          // enabling mass storage failed because its disabled (not allowed) on device
        VolumeErrorDeviceMediaCardDisabled,         // enabling mass storage failed because device media card is disabled
        VolumeErrorTargetVolumeNotFound,            // volume already not active (not present)
        VolumeErrorVolumeNotMounted,                // disabling volume failed, volume not mounted
        VolumeErrorVolumeNotUnmounted,              // enabling failed, volume not unmounted
        /// <summary>
        /// This is the only USB mass storage error caused by another access mode being active. The
        /// volume cannot switch to USBMS while MTP holds it.
        /// </summary>
        VolumeErrorMtpActive,                       // mtp is active, can't toggle usbms

        /// <summary>
        /// The MtpSwitch codes belong to switching a volume into MTP mode. They are separate from
        /// the VolumeError codes, which cover enabling or disabling USB mass storage.
        /// </summary>
        MtpSwitchErrorDeviceConnectionError,        // MTP Switch failed due to connection issue
        MtpSwitchErrorUserRefused,                  // MTP Switch failed due to user's refusal

        MtpSwitchDeviceError,                       // MTP Switch failed because device is in the appropriate state

        /// <summary>
        /// This code covers both absent and unmounted media. It therefore does not by itself say
        /// whether a card is inserted.
        /// </summary>
        NoMediaInstalled,                           // 5.0/6.0 - volume operation failed because no media present (i.e. disabled because media absent or unmounted)

        CommunicationError,                         // 5.0/6.0 - communication error

        DeviceDetached,

        /// <summary>
        /// The codes marked 4.x and 5.0/6.0 apply only to devices on those software lines. A caller
        /// should not expect every code from every device.
        /// </summary>
        DeviceErrorVolumeEnableNotSupported,        // 4.x - volume enable not supported
        VolumeErrorAuthenticationSetupRequired,     // 4.x - user authentication setup

        /// <summary>
        /// GeneralError is declared last. New codes added before it would change its number.
        /// </summary>
        GeneralError, // 5.0/6.0 - general error
        // Names the callers use.
        Unknown,
        DirectoryNotFound,
        MtpStart_MtpInterfaceNotEnabled_Exception,
        MtpFeatureSupported_MtpNotEnabled_Exception,
        MtpExit_Failed_Exception,
        MassStorageStart_NoExportableCapacity_Exception,
        ReleaseManager_Instance_Exception,
        MassStorageDataConnectionException,
        MtpDataConnectionException,
        MassStorageExit_MassStorageUserCancelledException,
        OK = None,
        Success = None,
        MtpActive = VolumeErrorMtpActive,
        DeviceUserRejectedMtpToUsbMsSwitch = MtpSwitchErrorUserRefused,
        MassStorageException_MediaNotMountedOrEmpty = NoMediaInstalled,
        MassStorageFeatureSupported_MassStorageNotEnabled_Exception = VolumeErrorUsbMassStorageDisabled,
        MassStorageFeatureSupported_MediaCardSupportNotEnabled_Exception = VolumeErrorDeviceMediaCardDisabled,
        ConnectionFileSystemException = CommunicationError
    };

    /// <summary>
    /// Represents the encryption state of the file system.
    /// </summary>
    public enum EncryptionState
    {
        /// <summary>
        /// Unknown is zero, so an encryption mode that has not been read yet reads as Unknown, not
        /// as NotEncrypted.
        /// </summary>
        Unknown,            // encryption state is currently unknown
        NotEncrypted,       // fs not currently encrypted
        /// <summary>
        /// EncryptionMode and MediaEncryptionMode each carry one of these values independently. The
        /// internal file system and the media can therefore differ.
        /// </summary>
        Encrypted,          // fs is currently encrypted
        // Names the callers use.
        EncryptionState_Disabled = NotEncrypted,
        Yes = Encrypted
    }

    /// <summary>
    /// The interface for FileSystemService.
    /// </summary>
    public interface IFileSystemService
    {
        /// <summary>
        /// Gets encryption mode.
        /// </summary>
        EncryptionState EncryptionMode { get; }

        /// <summary>
        /// Gets media encryption mode.
        /// </summary>
        EncryptionState MediaEncryptionMode { get; }

        /// <summary>
        /// Gets a value indicating whether this has a content store volume.
        /// </summary>
        bool HasContentStoreVolume { get; }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Acquires the volume file system.
        /// </summary>
        /// <param name="volume">the volume to acquire</param>
        /// <returns>an instance representing the volume file system</returns>
        IFileSystem AcquireVolumeFileSystem(IMassStorageVolume volume);
    }
}
