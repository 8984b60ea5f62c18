namespace Torrora.Media
{
    /// <summary> Lists the transfer status codes used for media files. </summary>
    public enum MediaItemStatus
    {
        /// <summary>The media item is not eligible to be transferred due to insufficient memory.</summary>
        DID_NOT_FIT_DESTINATION,
        /// <summary>The media item is a file that is too large to be transferred to the appliance.</summary>
        MAXIMUM_FILESIZE_EXCEEDED,

        /// <summary>The media item's UNC file is not available.</summary>
        UNCFILENOTFOUND,

        /// <summary>The media item is not available.</summary>
        FILENOTFOUND,
        /// <summary>The media item is protected by a digital rights management license.</summary>
        DRM,
        /// <summary>The item is a supported media file.</summary>
        SUPPORTED,
        /// <summary>The file transfer status cannot be determined.</summary>
        UNKNOWN,
        /// <summary>The media item is an Apple Lossless audio file, which is not supported.</summary>
        APPLE_LOSSLESS_AUDIO_FILE,
        /// <summary>The media item is not supported by the device.</summary>
        UNSUPPORTED_BY_DEVICE,
        /// <summary>The media item is a file whose path is too long to be transferred to the appliance.</summary>
        PATH_TOO_LONG,
        /// <summary>Status could not be determined</summary>
        OTHER,
        /// <summary>The media item is not supported.</summary>
        UNSUPPORTED,
        /// <summary>The media item is a Dolby Digital audio file, which is not supported.</summary>
        AC3 = 15,
        /// <summary>The media item's path on the device exceeds the maximum path length.</summary>
        MAXIMUM_DEVICE_PATH_LENGTH_EXCEEDED = 12,
        /// <summary>The media item is the original file that was imported from the appliance</summary>
        ORIGINAL_IMPORT_FILE,
        /// <summary>The media item is only stored in the cloud</summary>
        INCLOUD,
        // Names the sync parts use (Torrora.Media.CommandRunner, Torrora.Media.Transport): aliases where they mean a status above, new
        // values (after AC3 = 15) otherwise.
        FileOrDirectoryNotFound = FILENOTFOUND,
        TransferOverflow = DID_NOT_FIT_DESTINATION,
        DeviceFull = 16,
        MetadataFilenameExceedsAllowedLegth,
        NotAvailable,
        NotTransferred,
        // Names the Documents feature (CalneVio.Documents) uses: new values for the unsupported-metadata and
        // read-error reasons, aliases otherwise.
        METADATA_UNSUPPORTED_SEMANTIC_ERROR = NotTransferred + 1,
        METADATA_UNSUPPORTED_SYNTAX_ERROR,
        MEDIA_UNSUPPORTED_IO_ERROR,
        METADATA_UNSUPPORTED = UNSUPPORTED,
        PathTooLong = PATH_TOO_LONG,
        FILE_HAS_DRM = DRM,
        NOT_ENCOUGH_SPACE = DID_NOT_FIT_DESTINATION,
        FILE_NOT_FOUND = FILENOTFOUND,
        FILE_IS_UNC = UNCFILENOTFOUND,
        MAXIMUM_FILE_SIZE_EXCEEDED = MAXIMUM_FILESIZE_EXCEEDED,
        // Names the sync engine (Torrora.Media.Sync) uses: aliases where they mean a status above, new values otherwise.
        Supported = SUPPORTED, Valid = SUPPORTED, UnsupportedFormat = UNSUPPORTED, UnsupportedForOriginalDevice = UNSUPPORTED_BY_DEVICE,
        ErrorFileNotFound = FILENOTFOUND, OriginalImported = ORIGINAL_IMPORT_FILE,
        AssertFailed = MEDIA_UNSUPPORTED_IO_ERROR + 1, CircumstancesNotCompatibleWithDestinationDevice, HasNoStatus, Managed, Unmanaged, NotifiedOfImport,
        SupportedAndRequiresConversion, UpdatedOrphan, UploadPending,
        // Names the media feature module (CalneVio.Media) uses: aliases where they mean a status above, new values otherwise.
        Unsupported = UNSUPPORTED, DrmProtected = DRM, Protected = DRM, NotCopiedOutOfSpace = DID_NOT_FIT_DESTINATION,
        OutOfSpace = DID_NOT_FIT_DESTINATION, LocalFileMissing = FILENOTFOUND, NotFound = FILENOTFOUND, IsCloudFile = INCLOUD,
        OriginalImportItemInCloud = INCLOUD, UNCEnabled = UNCFILENOTFOUND, NetworkNotFound = UNCFILENOTFOUND,
        FileSizeTooBig = MAXIMUM_FILESIZE_EXCEEDED, FileSizeExceeded = MAXIMUM_FILESIZE_EXCEEDED,
        ExceedsMaxFileSize = MAXIMUM_FILESIZE_EXCEEDED, UnsupportedCodec = UNSUPPORTED_BY_DEVICE,
        OriginalImportItemNotFound = ORIGINAL_IMPORT_FILE, SyncSupported = SUPPORTED, Playable = SUPPORTED, Ok = SUPPORTED,
        SyncUntested = UNKNOWN, FileMissing = UploadPending + 1, FileNotRecognized, FileNameInvalid, InvalidMediaFile,
        OriginalImportItemCopyError, QueuedForDelete,
    }

    /// <summary>Reason a file's destination isn't supported.</summary>
    public enum MediaItemStatusDestination
    {
        /// <summary>
        /// Members carry no explicit values, so they number 0 to 8 in declaration order; Unknown is
        /// 0 and so is the default for an unset field. Inserting a member before the end shifts
        /// every later value for anything stored or compared numerically.
        /// </summary>
        Unknown, Supported, UnsupportedExtension, UnsupportedEncoding, UnsupportedProtected, UnsupportedAppleLossless, UnsupportedOther, MaximumFileSizeExceeded, MaximumPathLengthExceeded,
        // Names the device capabilities (Torrora.Media.Device) use; a desktop destination takes every item.
        NotYetDetermined = Unknown, CannotPlay = UnsupportedExtension, Drm = UnsupportedProtected,
        AlacUnsupported = UnsupportedAppleLossless, Desktop = Supported,
        // Names the sync engine (Torrora.Media.Sync) uses.
        ValidSync = Supported, UnsyncableMediaType = UnsupportedExtension, NotFound = MaximumPathLengthExceeded + 1, Present,
    }

    /// <summary>Reason a file isn't supported by its source.</summary>
    public enum MediaItemStatusSource
    {
        /// <summary>
        /// Supported is listed first, so a default-initialized value reads as Supported rather than
        /// Unsupported.
        /// </summary>
        Supported, Unsupported,
        // Names the media sources (Torrora.Media.Source) use.
        Available = Supported, FormatNotSupported = Unsupported
    }

    /// <summary>Was a transform required for this file?</summary>
    public enum MediaItemStatusTransform
    {
        /// <summary>
        /// Unknown is 0, so a field that was never assigned reads as Unknown rather than Supported
        /// or Unsupported.
        /// </summary>
        Unknown, Supported, Unsupported
    }

    /// <summary>The policy on converting files that the destination doesn't support.</summary>
    public enum MediaItemStatusTransformPolicy
    {
        /// <summary>With Defer To Device, a file's required conversion is determined by its destination appliance.</summary>
        DeferToDevice,
        /// <summary> With Override Device, a file's destination appliance does not dictate if it must be converted. </summary>
        OverrideDevice,
        // Name the media sources (Torrora.Media.Source) use for videos, which are never transformed: the device decides.
        Forbidden = DeferToDevice
    }

    /// <summary>Reason a file doesn't exist.</summary>
    public enum MediaItemStatusExistence
    {
        /// <summary>
        /// Unknown is 0, so existence stays Unknown until something assigns it. InCloud was added
        /// last, so the values of the earlier members stay the same.
        /// </summary>
        Unknown, Found, FileNotFound, UncFileNotFound,
        /// <summary>The media item is only stored in the cloud</summary>
        InCloud,
        // Names the sync engine (Torrora.Media.Sync) uses.
        Present = Found, Missing = FileNotFound, Unavailable = UncFileNotFound,
        // Name the media sources (Torrora.Media.Source) use for an iTunes track kept in the cloud.
        Irretrievable = InCloud,
    }

    /// <summary> Lists the transfer status codes used for media files supporting WiFi Import Sync. </summary>
    public enum WifiMediaItemStatus
    {
        /// <summary>The item is protected by a digital rights management license.</summary>
        DRM,
        /// <summary>The item has some other status.</summary>
        OTHER,
        /// <summary>The item is a supported media file.</summary>
        SUPPORTED,
        /// <summary>The item has an incomplete or unrecognized UNC path and is not being synchronized to the device.</summary>
        UNCPATH,
        /// <summary>The item is not available.</summary>
        FILENOTFOUND,
        /// <summary>The status is unknown.</summary>
        UNKNOWN,
        /// <summary>The media item is an Apple Lossless audio file, which is not supported.</summary>
        APPLE_LOSSLESS_AUDIO_FILE,
        /// <summary>Marks the start of the status values that are not Wi-Fi values.</summary>
        NON_WMS_STATUS = 100,
    }

    /// <summary> Specifies the source of the media item. </summary>
    public enum MediaSource
    {
        /// <summary>
        /// None is 0. WMP is 2, then the numbering jumps to 4, so no member has the value 3.
        /// PicturesDesktop through VideosDevice keep the same numbers as the matching
        /// LibraryIdentifier members, for example PicturesDesktop and DesktopPictureLibrary are
        /// both 4. Keep the two enums aligned if either one changes.
        /// </summary>
        None,
        /// <summary>The media item is an iTunes music file.</summary>
        iTunes,
        /// <summary>The media item is a Windows Media Player music or video file.</summary>
        WMP,
        /// <summary>The media item is a Desktop Picture file.</summary>
        PicturesDesktop = 4,
        /// <summary>The media item is a Device Picture file.</summary>
        PicturesDevice,
        /// <summary>The media item is a Desktop Music file.</summary>
        MusicDesktop,
        /// <summary>The media item is a Desktop Video file.</summary>
        VideosDesktop,
        /// <summary>The media item is a Device Video file.</summary>
        VideosDevice,
        /// <summary>All media items.</summary>
        All,
        // Names used by the media hub and the sync parts (Torrora.Media.* and Videos).
        MusicDevice,
        DocsDesktop,
        DocsDevice,
        Unset,
        Library,
        Pine,
        Podcast,
        Mews,
        File,
        Movie,
        OtherPrimary,
        OtherSecondary,
        OtherUser,
        PlaybookPrimary,
        PlaybookSecondary,
        FileSD,
        iPod,
        // Names used by the data sources (Torrora.Media.Source) and the sync engine (Torrora.Media.Sync). The engine's detectors are keyed
        // by the names on the left, the data sources report the ones on the right: they are one source.
        ITunes = iTunes, WindowsMediaPlayer = WMP, DesktopPictures = PicturesDesktop, DesktopVideos = VideosDesktop,
        DeviceMusic = MusicDevice, DevicePictures = PicturesDevice, DeviceVideos = VideosDevice, DeviceVideo = VideosDevice,
        DeviceDocuments = DocsDevice, DeviceDocs = DocsDevice,
        AcrobatSynced = iPod + 1, ActiveMusic, ActivePlaylist, Any, Audio, BluetoothObex, CameraRoll,
        Cleanup, ClipArt, DataSourceAlbums, DataSourceDocuments, DataSourceMusic, DataSourcePictures, DataSourcePlaylists,
        DataSourceRingtones, DataSourceSavedMessages, DataSourceSmartPlaylists, DataSourceVideoPlaylists, DataSourceVideos, DesktopMediaCollection, DesktopPlayer, Device,
        Docs, Document, Documents, DocumentsSynced, FileSystem, FileTransfer, FileTransferInDevices, HomeNetworkingDocuments,
        HomeNetworkingVideos, ITunesCore, ITunesDocuments, ITunesMusic, ITunesVideos, Image, ImageInDevices,
        Images, Import, ImportPicture, ImportVideo, ImportedVideos, LeftPaneSearch, MediaServerMusicList, MediaServerPicturesList,
        MediaServerVideoList, MetaBrowser, Music360Music, Music360Playlist, MusicApp, MusicAppSynced, MusicInDevices,
        MusicSynced, MusicTorrora, MusicVideo, MyDocsDocuments, MyDocsMusic, MyDocsPictures, MyDocsVideos, MyPicturesFolder,
        OtherVideo, Pandora, Photo, PictureCamera, PictureFolder, PictureSync, 
        PicturesDesktopOnly, PicturesImport, PicturesSynced, PlaybookCameraRoll, Playlist, PlaylistFile, Playlists, Radio,
        Radiohead, RemoteItunes, Ringtone, SpecialPlaylist, SyncLive, UsbMsc, UserFolder,
        VideoCamera, VideoForDesktop, VideoForDevice, VideoInDevices, VideoSync, VideosDesktopOnly,
        VideosImport, VideosSynced, WMPCore, WMPDocuments, WMPMusic, WMPPictures, WMPVideos, WallpaperGallery,
        WallpaperPhoto, iTunesMusic, iTunesPodcast,
        // Names the helper's media plug-in (CalneVioHelper.Media) and the older loader (Torrora.Wms.Sync) use.
        // One source, one value: the names the stored music setting, the services and the loaders use for a
        // source the detector loader registers (Music: the kind MediaSources.Base gives iTunes and WMP).
        Unknown = None, IPodMusicAllTracks = iTunes, WmpMusic = WMP, Music = MusicDesktop,
        Picture = PicturesDesktop, Pictures = PicturesDesktop, Video = VideosDesktop, Videos = VideosDesktop,
        CameraImage = PicturesDevice, PictureImport = PicturesDevice, CameraVideo = VideosDevice, VideoImport = VideosDevice,
        Itunes = iTunes, WindowsMediaPlayerLibrary = WMP, Undefined = Unknown,
        // Names the media feature module (CalneVio.Media) uses: aliases, and the other music sources it lists (application data,
        // a media folder) and the Wi-Fi server's library.
        Invalid = None, NotSpecified = None, Wmp = WMP, WindowsMedia = WMP, Computer = PicturesDesktop, Camera = PictureCamera,
        GeneralVideo = VideosDevice, AppData = iTunesPodcast + 1, MediaFolder, WifiServer,
    }
}
