namespace Torrora.Media.Common
{
    #region LibraryEnums.cs

    /// <summary> Specifies the TransformRequired enum. </summary>
    public enum TransformRequired
    {
        /// <summary>A transform required status has not been determined for a particular item in a playlist.</summary>
        Indeterminate,
        /// <summary>A transform is required for this playlist.</summary>
        Required,
        /// <summary>A transform is not required for this playlist.</summary>
        NotRequired,
        /// <summary>A transform is not supported because this conversion type is not supported.</summary>
        NotSupported,
        // Names the video parts (Videos) use.
        Yes = Required,
        No = NotRequired,
        UnknownState = Indeterminate,
        // Name the media feature module (CalneVio.Media) uses.
        Unknown = Indeterminate,
        // Names the sync engine (Torrora.Media.Sync) uses.
        FileDoesNotRequireTransorm = NotRequired, FileRequiresTransform = Required, Transform = Required, FileSizesIdentical = NotSupported + 1,
        HighFidelityImageToScreenSizedImage,
    }

    /// <summary>Used for indicating known libraries.</summary>
    public enum LibraryIdentifier
    {
        /// <summary> The Windows Media Player library. </summary>
        WmpLibrary = 2,
        /// <summary> The desktop picture library. </summary>
        DesktopPictureLibrary = 4,
        /// <summary> The device picture library. </summary>
        DevicePictureLibrary = 5,
        /// <summary> The desktop video library. </summary>
        DesktopVideoLibrary = 7,
        /// <summary> The device video library. </summary>
        DeviceVideoLibrary = 8,
        // Names the data access (Torrora.Media.DataAccess) and device (Torrora.Media.Device) parts use; the device's settings name the
        // desktop media library by the WMP library id. Each value is the value of its MediaSource
        // (MediaSessionDataAccess casts one to the other): MyDocuments is DocsDesktop.
        MyDocuments = 11,
        Picture = DesktopPictureLibrary,
        Pictures = DesktopPictureLibrary,
        Video = DesktopVideoLibrary,
        Videos = DesktopVideoLibrary,
        DevicePicture = DevicePictureLibrary,
        DeviceVideo = DeviceVideoLibrary,
        GallaViaMedia = WmpLibrary,
        // Name the media sources (Torrora.Media.Source) use.
        WMP = WmpLibrary,
    }
    #endregion LibraryEnums.cs

    /// <summary> The reason a call to AddMusicFolder or AddVideoFolder failed. </summary>
    public enum AddFolderFailureReason
    {
        /// <summary> Success </summary>
        Success,
        /// <summary> The folder to be added refers to a removable media storage device (e.g. a USB). </summary>
        RemovableMedia,
        /// <summary> The folder to be added refers to a CD-ROM. </summary>
        CdRom,
        /// <summary> The folder to be added refers to a folder which is a device file system location. </summary>
        GallaViaFolder,
        /// <summary> The folder to be added can not be accessed due to unauthorized access. </summary>
        UnAuthorizedAccess,
        /// <summary> The folder to be added refers to a network drive that is not ready. </summary>
        NetworkDriveNotReady,
        /// <summary> The folder to be added refers to a folder which has already been added. </summary>
        AlreadyExists,
        /// <summary> The folder to be added refers to the root a storage device. </summary>
        RootFolder,
        /// <summary> The folder to be added refers to a folder on a device that is too deep. </summary>
        PathTooLong,
        /// <summary> The operation is not supported for the current media library. </summary>
        ServiceNotAvailable,
        /// <summary> The folder to be added refers to a web folder which is not supported. </summary>
        WebFolder,
        DoesntExist,
        ParentFolderAlreadyExists,
        // Names the sync engine (Torrora.Media.Sync) uses: aliases where they mean a reason above, new values otherwise.
        None = Success, Ok = Success, FolderNotFound = DoesntExist, IsRemovable = RemovableMedia, IsCdRom = CdRom, CdRomVolume = CdRom,
        IsDevice = GallaViaFolder, DevicePath = GallaViaFolder, NetworkNotAvailable = NetworkDriveNotReady,
        DeviceNotConnected = ParentFolderAlreadyExists + 1, VolumeNotReady, Readonly, ReadOnlyVolume = Readonly, InvalidFolder, InternalError,
        // Names the media sources (Torrora.Media.Source) use.
        SourcePathTooLong = PathTooLong, UnauthorizedException = UnAuthorizedAccess, Duplicate = AlreadyExists,
        // Names the media feature module (CalneVio.Media) uses: aliases, and a network (UNC) folder, which it refuses.
        PreviouslyAdded = AlreadyExists, GallaViaDrive = GallaViaFolder, Root = RootFolder, AccessDenied = UnAuthorizedAccess,
        SyncServiceNotAvailable = ServiceNotAvailable, Removable = RemovableMedia, NotADirectory = CdRom, UNC = InternalError + 1, InvalidUNCPath = UNC,
    }
}
