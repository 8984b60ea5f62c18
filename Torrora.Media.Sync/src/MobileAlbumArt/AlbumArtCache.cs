/*
 * Builds and maintains a per-library folder of album art files, one ".art" file per album, each
 * holding a small and a larger JPEG rendition. InitializeDirectory creates the folder and, if the
 * library's single legacy art file exists, splits it into per-album files using each Wi-Fi
 * device's stored offsets. ApplyAlbumArtChanges and UpdateLocalCache both pass images through
 * Save, which scales the source and hands the encoded bytes to WriteArtFile. Their results have
 * the shapes that AlbumArtChangesFileManager.UpdateChangesFiles and
 * AlbumArtSynchronizer.SyncArtFiles take.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Format.TLE;
using Torrora.Media.Images.Editor;
using Torrora.Media.Images.Utilities;
using Torrora.Media.Music;
using Torrora.Media.Resolver;
using Torrora.Media.Sync.MobileMediaSync;
using CalneVio.Services.Tasks;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    // The TLE data buffer, not the device stand-in's global DataBuffer struct.
    using DataBuffer = Torrora.Media.Format.TLE.DataBuffer;

    public class AlbumArtCache
    {
        private readonly IntegerLibraryId _libraryId;
        /// <summary>
        /// Computed once from the library id. Every file the class reads or writes is directly
        /// inside it, named by AlbumIdConversion.ToFileNameString.
        /// </summary>
        private readonly IFolderPath _artCacheDirectory;

        public AlbumArtCache(IntegerLibraryId libraryId)
        {
            _libraryId = libraryId;
            _artCacheDirectory = GetCacheDirectory(libraryId);
        }

        /// <summary>
        /// Static so other code can find a library's cache folder without an instance. The folder
        /// is named by the library id's file-name string under the user mobile album art cache
        /// root.
        /// </summary>
        public static IFolderPath GetCacheDirectory(IntegerLibraryId libraryId)
        {
            return Constants.MediaSyncConstantFolders.UserMobileAlbumArtCache.Combine(libraryId.ToFileNameString());
        }

        public IFolderPath ArtCacheDirectory
        {
            get
            {
                return _artCacheDirectory;
            }
        }

        /// <summary>
        /// The folder upgrade runs on every call. The rest runs only when the cache folder is
        /// missing, so legacy conversion happens once each time the folder has to be created.
        /// </summary>
        public void InitializeDirectory(IMobileMediaSyncDisconnectedConfigurationManager configurationManager, IMusicLibrary library)
        {
            LibraryIdVersionManager versionManager = new LibraryIdVersionManager();
            versionManager.UpgradeMobileAlbumArtFolder();

            if (!ArtCacheDirectory.Exists)
            {
                // Create art cache directory
                ArtCacheDirectory.EnsureExists();

                // The legacy data is one file in the application data folder, named after the
                // library id with an "art" extension. Because the converter skips albums whose
                // file already exists, an album listed by several devices is extracted only from
                // the first device's offset.
                var legacyArtFilePath = Constants.MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension(_libraryId.ToFileNameString(), "art");
                if (legacyArtFilePath.Exists)
                {
                    using (var converter = new LegacyAlbumArtConverter(legacyArtFilePath, ArtCacheDirectory))
                    {
                        foreach (var pin in configurationManager.GetWifiEnabledDevicePins())
                        {
                            // Pins are formatted as eight-digit uppercase hex here, e.g. 0x1A2B
                            // becomes "00001A2B".
                            var artOffsets = MobileChangeHandler.ReadCachedArtOffsetsFromFile(pin.ToString("X8"), library);
                            converter.Convert(artOffsets);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Each key is cast to a track id and resolved, and unresolved tracks are skipped. A null
        /// path marks the track's album for deletion and an existing path marks it for new art. A
        /// non-null path to a missing file is ignored. When several tracks of one album carry
        /// paths, the last one seen wins. Deletions run before saves, so an album that is both
        /// deleted and given art ends with a fresh file and appears in both outputs.
        /// </summary>
        public void ApplyAlbumArtChanges(IMusicLibrary musicLibrary, Dictionary<IMediaRef, IFilePath> albumArtUpdates, out IEnumerable<IntegerAlbumId> albumsToAdd, out IEnumerable<IntegerAlbumId> deletedAlbumIds)
        {
            ArtCacheDirectory.EnsureExists();

            var albumArtChanges = new Dictionary<IntegerAlbumId, IFilePath>();
            var deletedAlbums = new HashSet<IntegerAlbumId>();

            IMusicTrack track;
            foreach (var update in albumArtUpdates)
            {
                if (musicLibrary.TryResolve((IntegerTrackId)update.Key, out track))
                {
                    if (update.Value == null)
                    {
                        deletedAlbums.Add(track.Album.Id);
                    }
                    else if (update.Value.Exists)
                    {
                        albumArtChanges[track.Album.Id] = update.Value;
                    }
                }
            }

            // Must come before the saves below. Reversed, an album in both sets would lose its
            // newly written file.
            AlbumDirectoryHelper.DeleteAlbums(deletedAlbums, ArtCacheDirectory);

            foreach (var artFilePair in albumArtChanges)
            {
                // Overwrite is true so changed art replaces the cached file. If Save returns
                // false, the album still stays in albumsToAdd.
                Save(artFilePair.Value, artFilePair.Key, true);
            }

            // Dictionary.Keys is a live view of the dictionary, not a separate copy.
            albumsToAdd = albumArtChanges.Keys;
            deletedAlbumIds = deletedAlbums;
        }

        /// <summary>
        /// Walks every track and records each album the first time one of its tracks gets a
        /// successful Save. The map's values are always 1; only its keys matter. Existing files are
        /// kept without rewriting because overwrite is false. On cancellation it returns null at
        /// once, leaving the files written so far and skipping the cleanup below.
        /// </summary>
        public IDictionary<IntegerAlbumId, int> UpdateLocalCache(IMusicLibrary library, ICancelable task)
        {
            // Create art cache directory
            ArtCacheDirectory.EnsureExists();

            var artAlbumIds = new Dictionary<IntegerAlbumId, int>();

            foreach (var track in library.Tracks)
            {
                if (task.IsCancelRequested)
                {
                    return null;
                }

                var albumId = track.Album.Id;
                // The ContainsKey check stops further saves once an album succeeds. If one track's
                // art fails, later tracks of the same album still get a try.
                if (track.ArtFilePath != null && !artAlbumIds.ContainsKey(albumId) && Save(track.ArtFilePath, albumId, false))
                {
                    artAlbumIds[albumId] = 1;
                }
            }

            // Delete orphaned local cache files
            AlbumDirectoryHelper.DeleteOrphanedAlbumArtFiles(artAlbumIds, _artCacheDirectory);
            // Runs after orphan removal. It clears every ".rem" file whose base name ends in
            // "art", whatever the album.
            AlbumDirectoryHelper.DeleteAllEncryptedAlbumArtFiles(_artCacheDirectory);

            return artAlbumIds;
        }
        
        /// <summary>
        /// Returns true when a cached file already exists and overwriting is off, without checking
        /// the source. Returns false when the source is missing or cannot be loaded or encoded.
        /// Errors from WriteArtFile happen outside the try and propagate.
        /// </summary>
        public bool Save(IFilePath originalArtPath, IntegerAlbumId albumId, bool overwriteExisting)
        {
            // Resize the images to save internal storage space in the cache and sync time to device
            var artFilePath = AlbumDirectoryHelper.GetAlbumFilePath(_artCacheDirectory, albumId);
            if (!overwriteExisting && artFilePath.Exists)
            {
                // file already exists and we are not overwriting existing files
                return true;
            }
            if (!originalArtPath.Exists)
            {
                return false;
            }

            byte[] thumbnailBytes;
            byte[] largeBytes;
            try
            {
                using (var largeImage = Image.FromFile(originalArtPath.NativePath))
                {
                    // If neither side exceeds 256 pixels, the large rendition keeps the source
                    // size and is only re-encoded as JPEG.
                    var needsLargeVersion = largeImage.Height > 256 || largeImage.Width > 256;

                    Image mediumImage;
                    Image mobileLargeImage = largeImage;
                    // The longer side is scaled to the target and the shorter one in proportion,
                    // using integer division. A 600x400 source takes the else branch: medium 96x64
                    // and large 256x170 (256*400/600 = 170.67, truncated). A 300x500 source gives
                    // 57x96 and 153x256. Square sources take the else branch.
                    if (largeImage.Height > largeImage.Width)
                    {
                        mediumImage = ImageEditor.GetScaledImage(largeImage, 96 * largeImage.Width / largeImage.Height, 96, true);
                        if (needsLargeVersion)
                        {
                            mobileLargeImage = ImageEditor.GetScaledImage(largeImage, 256 * largeImage.Width / largeImage.Height, 256, true);
                        }
                    }
                    else
                    {
                        mediumImage = ImageEditor.GetScaledImage(largeImage, 96, 96 * largeImage.Height / largeImage.Width, true);
                        if (needsLargeVersion)
                        {
                            mobileLargeImage = ImageEditor.GetScaledImage(largeImage, 256, 256 * largeImage.Height / largeImage.Width, true);
                        }
                    }

                    // save to byte array memory streams
                    thumbnailBytes = ImageIOUtil.ImageToByteArray(mediumImage, ImageFormat.Jpeg);
                    largeBytes = ImageIOUtil.ImageToByteArray(mobileLargeImage, ImageFormat.Jpeg);
                    mediumImage.Dispose();
                    // The using block disposes largeImage, so mobileLargeImage is disposed here
                    // only when it is a separately scaled copy.
                    if (mobileLargeImage != largeImage)
                    {
                        mobileLargeImage.Dispose();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Track album art file not found: {0}", originalArtPath));
                return false;
            }
            catch (OutOfMemoryException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid album art file was found for track: {0}", originalArtPath));
                return false;
            }
            catch (Exception)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Exception occurred saving art for: {0}", originalArtPath));
                return false;
            }

            WriteArtFile(artFilePath, thumbnailBytes, largeBytes);
            return true;
        }

        /// <summary>
        /// Writes marker byte 0xAA, the thumbnail length as a compressed int and the thumbnail
        /// bytes. Then it writes marker 0xAB, the large length and the large bytes.
        /// LegacyAlbumArtConverter reads this same sequence from the legacy file.
        /// </summary>
        public static void WriteArtFile(IFilePath artFilePath, byte[] thumbBytes, byte[] largeBytes)
        {
            var buffer = new DataBuffer();
            buffer.writeByte(0xAA);
            var thumbImageCount = thumbBytes.Length;
            buffer.writeCompressedInt(thumbImageCount);
            buffer.write(thumbBytes);

            buffer.writeByte(0xAB);
            var largeImageCount = largeBytes.Length;
            buffer.writeCompressedInt(largeImageCount);
            buffer.write(largeBytes);
            
            using (var fs = artFilePath.OpenWrite())
            {
                fs.Write(buffer.toArray(), 0, buffer.getLength());
            }
        }
    }
}
