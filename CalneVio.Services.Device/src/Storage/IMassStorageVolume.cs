using CalneVio.Services.Device.FileSystem;

namespace CalneVio.Services.Device.Storage
{
    /// <summary>
    /// Used by desktop / dftp to determine mass storage volume types.
    /// </summary>
    public enum MassStorageVolumeType
    {
        /// <summary>
        /// Unknown is zero and is the normal value, so most volumes report neither ContentStore nor
        /// Internal.
        /// </summary>
        Unknown,            // common case, for most volumes
        ContentStore,       // only available for OS versions >= 5.0
        Internal,
        Removable,
        /// <summary>
        /// All is for queries only and is not the type of any real volume.
        /// IMassStorageVolumes.GetVolume and HasVolume are queried by type.
        /// </summary>
        All,                // special values used for mass storage queries
        // Names the callers use.
        External,
        MediaStore,
        Network,
        InternalStore = Internal,
        MassStorageVolumeType_ContentStore = ContentStore,
        ExternalStore = Removable,
        MassStorageVolumeSdCard = Removable,
        InternalSDCard = Removable
    }

    /// <summary>
    /// How to access the volume.
    /// </summary>
    public enum MassStorageVolumeAccessMode
    {
        /// <summary>
        /// Native is zero, so a volume reads as native access unless it is set to Dftp.
        /// </summary>
        Native,
        /// <summary>
        /// Dftp access goes through DftpPath, not LocalPath.
        /// </summary>
        Dftp,
        // Names the callers use.
        Read,
        ReadWrite,
        DftpReadWrite = Dftp,
        Mount = Native,
        WriteAccess = ReadWrite
    }

    /// <summary>
    /// What is on the volume (different from type in certain scenarios).
    /// For example, for internal volume, a handheld may have media
    /// or it may have stuff like ROM files, etc.
    /// </summary>
    public enum MassStorageVolumeContentType
    {
        /// <summary>
        /// Unknown is zero. The content type can differ from the volume type; an internal volume,
        /// for example, may or may not hold media.
        /// </summary>
        Unknown,
        Any,
        Media,
        DesktopConfiguration,
        // Names the callers use.
        PluginDiscrete,
        ContentMediaStore = Media
    }

    /// <summary>
    /// Transport type that the volume is mapped on.
    /// </summary>
    public enum MassStorageVolumeTransportType
    {
        /// <summary>
        /// UsbmsDftp is zero and is the default transport. NetworkRndis volumes are reached through
        /// NetworkPath.
        /// </summary>
        UsbmsDftp,
        NetworkRndis,
        // Names the callers use.
        Network = NetworkRndis
    }

    /// <summary>
    /// Volume status.
    /// </summary>
    public enum MassStorageVolumeStatus
    {
        /// <summary>
        /// NotPresent is zero, so a new or unset volume reads as absent until Present is reported.
        /// </summary>
        NotPresent, // used when trying to toggle volume with sd card not present or filter disconnect and
                    // fs connect is occurring
        Present, // filters and file systems have connected
        // Names the callers use.
        On = Present,
        Off = NotPresent
    }

    /// <summary>
    /// Represents what mode the volume access in, if its MTP (DFTP), USBMS, or none.
    /// </summary>
    public enum MassStorageModeType
    {
        /// <summary>
        /// None is zero and means the volume is reachable by neither MTP nor USB mass storage.
        /// </summary>
        None,
        MediaTransferProtocol,                      // dftp or mtp
        /// <summary>
        /// USB mass storage and MTP exclude each other; VolumeErrorMtpActive reports the conflict
        /// when switching.
        /// </summary>
        UsbMassStorage,                             // FAT file system
    }

    /// <summary>
    /// Represents the reason for why a volume maybe in the disabled state.
    /// </summary>
    public enum DisableAgentType
    {
        /// <summary>
        /// None is the only value meaning the volume is enabled. The other values give the reason
        /// it is disabled.
        /// </summary>
        None,                                // its enabled
        /// <summary>
        /// Unknown means the volume is disabled but the cause is not known, which is different from
        /// None.
        /// </summary>
        Unknown,
        Policy,                              // policy has disabled the UsbMassStorage or DMS
        UserConfiguration,                   // quick settings or other settings has disabled the UsbMassStorage
    }

    /// <summary>
    /// A volume instance for a device.
    /// </summary>
    public interface IMassStorageVolume
    {
        /// <summary>
        /// Gets the dftp (mtp) path.
        /// </summary>
        string DftpPath { get; }

        /// <summary>
        /// Gets the local path.
        /// </summary>
        string LocalPath { get; }

        /// <summary>
        /// Gets the network path.
        /// </summary>
        string NetworkPath { get; }

        /// <summary>
        /// Gets the VolumeType enum.
        /// </summary>
        MassStorageVolumeType Type { get; }

        /// <summary>
        /// Gets the ContentType enum.
        /// </summary>
        MassStorageVolumeContentType ContentType { get; }

        /// <summary>
        /// Gets the VolumeTransportType enum.
        /// </summary>
        MassStorageVolumeTransportType TransportType { get; }

        /// <summary>
        /// Gets a value indicating whether the volume is mounted or not.
        /// </summary>
        bool IsMounted { get; }

        /// <summary>
        /// Gets a value indicating whether the volume is enabled or not.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets the reason why there was a problem attaching the volume, if any.
        /// </summary>
        DisableAgentType DisableAgent { get; }

        /// <summary>
        /// Gets the volume status.
        /// </summary>
        MassStorageVolumeStatus Status { get; }

        /// <summary>
        /// Gets the enable error code.
        /// </summary>
        FileSystemDetailedErrorCode EnableErrorCode { get; }
    }
}
