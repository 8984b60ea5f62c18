/*
 * Computes the file paths of the media data stores, building a new path object on every get.
 * Session and video info files sit in ApplicationData. Their names start with the desktop library
 * id as uppercase hex, followed by a suffix. The V602 variants use the older id generator, so
 * callers can locate files named with the older ids. Import registers and picture selection info
 * have fixed names. Album art settings live in the user art cache folder.
 */
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
public class AccessorFilePaths
{
    public IFilePath AlbumArtSettingsFilePath
    {
        // Combines the art cache folder with a fixed file name and returns the result as a file
        // path.
        get { return MediaSyncConstantFolders.UserMediaSyncArtCache.Combine<IFilePath>("AlbumArt.fenreto"); }
    }

    public IFilePath PictureSessionFilePath
    {
        get
        {
            // The id's Int64 value is formatted with "X". For example, 255 gives
            // "FF_PictureSession" with extension "dat". A negative value formats as 16 hex digits
            // of its two's complement, so -1 gives "FFFFFFFFFFFFFFFF".
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.Picture).AsInt64.ToString("X") + "_PictureSession", "dat");
        }
    }

    public IFilePath PictureSessionFilePathV602
    {
        get
        {
            // Same name pattern as PictureSessionFilePath, but built from the V602 id. The two
            // names differ only when the two ids differ.
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetV602DesktopLibraryId(LibraryIdentifier.Picture).AsInt64.ToString("X") + "_PictureSession", "dat");
        }
    }

    public IFilePath VideoSessionFilePath
    {
        get
        {
            // Video session files use the "vdat" extension, unlike picture and docs session files.
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.Video).AsInt64.ToString("X") + "_VideoSession", "vdat");
        }
    }

    public IFilePath VideoSessionFilePathV602
    {
        get
        {
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetV602DesktopLibraryId(LibraryIdentifier.Video).AsInt64.ToString("X") + "_VideoSession", "vdat");
        }
    }

    public IFilePath DocsSessionFilePath
    {
        get
        {
            // Documents get a current session path only; there is no V602 counterpart here.
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.MyDocuments).AsInt64.ToString("X") + "_DocsSession", "dat");
        }
    }

    // The import folder registers, one per media type.
    public IFilePath ImportPathArchiveFilePathMusic
    {
        // Import register names do not depend on the library id.
        get { return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("MusicImportPathArchive", "fenreto"); }
    }

    public IFilePath ImportPathArchiveFilePathPictures
    {
        get { return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("PictureImportPathArchive", "fenreto"); }
    }

    public IFilePath ImportPathArchiveFilePathVideos
    {
        get { return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("VideoImportPathArchive", "fenreto"); }
    }

    public IFilePath ImportPathArchiveFilePathDocs
    {
        get { return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("DocsImportPathArchive", "fenreto"); }
    }

    /// <summary>
    /// Maps an info type to its recent-info cache file.
    /// </summary>
    public IFilePath GetRecentInfoCacheFilePath(InfoType type)
    {
        switch (type)
        {
            case InfoType.PictureSelection:
                return MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("PictureSelectionInfo", "fenreto");
        }
        // Reached for any type other than PictureSelection. The message names the type.
        throw new System.InvalidOperationException(string.Format("No file path for info type {0}", type));
    }

    public IFilePath VideoInfoFilePath
    {
        get
        {
            // Unlike the session files, there is no underscore between the hex id and the suffix.
            // An id of 255 gives the name "FFVideoInformation" with extension "vdat".
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.Video).AsInt64.ToString("X") + "VideoInformation", "vdat");
        }
    }

    public IFilePath VideoInfoFilePathV602
    {
        get
        {
            // This is the file VideoInfoReader's factory asks to remove before reading.
            return MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(LibraryIdGenerator.GetV602DesktopLibraryId(LibraryIdentifier.Video).AsInt64.ToString("X") + "VideoInformation", "vdat");
        }
    }
}
}
