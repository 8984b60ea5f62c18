/*
 * Static helpers for listing, naming and deleting per-album ".art" files in a folder, used by the
 * cache, the device sync and the legacy converter. File names are album ids as produced by
 * AlbumIdConversion, so parsing a name back gives the album id.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    public class AlbumDirectoryHelper
    {
        /// <summary>
        /// Files whose names do not parse as an album id are skipped. Two names that parse to the
        /// same id, such as "1A" and "01A", make Add throw.
        /// </summary>
        public static IDictionary<IntegerAlbumId, int> GetAlbumIdsFromDirectory(IFolderPath folderPath)
        {
            var albumArtIds = new Dictionary<IntegerAlbumId, int>();

            foreach (var fileInfo in GetAlbumArtFiles(folderPath))
            {
                var albumId = AlbumIdConversion.FromString(fileInfo.FileNameWithoutExtension);
                if (albumId != null)
                {
                    albumArtIds.Add(albumId, 1);
                }
            }

            return albumArtIds;
        }

        public static IEnumerable<IFilePath> GetAlbumArtFiles(IFolderPath folderPath)
        {
            return folderPath.GetChildFilesWithExtensions("art");
        }


        /// <summary>
        /// Matches ".rem" files whose name before that extension ends in "art" in any case, e.g.
        /// "1A.art.rem".
        /// </summary>
        public static void DeleteAllEncryptedAlbumArtFiles(IFolderPath folderPath)
        {
            foreach (var file in folderPath.GetChildFilesWithExtensions("rem"))
            {
                if (file.FileNameWithoutExtension.EndsWith("art", StringComparison.InvariantCultureIgnoreCase))
                {
                    file.TryDelete();
                }                
            }
        }

        /// <summary>
        /// Deletes every ".art" file whose name does not parse or whose id is not a key of
        /// albumArtIds. The map's values are ignored. An empty map removes all art files.
        /// </summary>
        public static void DeleteOrphanedAlbumArtFiles(IDictionary<IntegerAlbumId, int> albumArtIds, IFolderPath folderPath)
        {
            foreach (var file in folderPath.GetChildFilesWithExtensions("art"))
            {
                var albumId = AlbumIdConversion.FromString(file.FileNameWithoutExtension);
                if (albumId == null || !albumArtIds.ContainsKey(albumId))
                {
                    file.TryDelete();
                }
            }
        }

        public static void DeleteAlbums(IEnumerable<IntegerAlbumId> deletedAlbumIds, IFolderPath folderPath)
        {
            foreach (var albumId in deletedAlbumIds)
            {
                var artFilePath = GetAlbumFilePath(folderPath, albumId);
                // TryDelete is used, so an album with no file is not an error.
                artFilePath.TryDelete();
            }
        }

        public static IFilePath GetAlbumFilePath(IFolderPath folder, IntegerAlbumId albumId)
        {
            return folder.ChildFileWithExtension(albumId.ToFileNameString(), "art");
        }
    }
}
