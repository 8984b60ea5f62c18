/*
 * Works out the .m3u path on the device for a playlist. The file goes under a Playlists folder in
 * the media root, in a subfolder named by the library id in lower-case hexadecimal, so id 255
 * gives Playlists/ff. The playlist name is cleaned and, when the full path would reach the device
 * path limit, shortened before the path validator picks the final path. GetPathOnDevice records
 * the chosen path through SetUsedPath, while PeekGetPathOnDevice returns the same kind of answer
 * without calling it.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination.Music
{
    public sealed class DevicePlaylistPathAssigner : PathAssigner
    {
        private readonly IntegerLibraryId _libraryId;

        public DevicePlaylistPathAssigner(IFolderPath musicFolderPath, IntegerLibraryId libraryId,
            IFileIdentityDetector fileIdentityDetector)
            : base(musicFolderPath, fileIdentityDetector)
        {
            _libraryId = libraryId;
        }

        /// <summary>
        /// Every key of __invalidChars becomes an underscore, and a typographic apostrophe becomes
        /// a plain one.
        /// </summary>
        private string NormalizePlaylistName(string name, IFolderPath playlistPath, string extension, bool respectMaxPath)
        {
            string fileName = name;
            foreach (char c in __invalidChars.Keys)
            {
                fileName = fileName.Replace(c, '_');
            }

            fileName = fileName.Replace('’', '\'');

            IFullPath fileOnDevice = playlistPath.ChildFileWithExtension(fileName, extension);
            // The length is checked on a path built under playlistPath, the same folder the room
            // for the name is worked out from.
            if (respectMaxPath && fileOnDevice.OriginalPath.Length >= _maxPathLengthOnDeviceForCopying)
            {
                // The room for the name is the limit less one, less the folder, the extension and
                // two more characters. With a limit of 200, a 100-character folder and "m3u", the
                // parts take 105 and the name is cut to 94 characters; if 20 or fewer characters
                // are left, PathTooLongException is thrown.
                int lengthOfPathComponents = playlistPath.OriginalPath.Length + 2 + extension.Length;
                if (lengthOfPathComponents >= _maxPathLengthOnDeviceForCopying - 1)
                {
                    throw new PathTooLongException(playlistPath.OriginalPath);
                }

                int charactersForFile = _maxPathLengthOnDeviceForCopying - 1 - lengthOfPathComponents;
                if (charactersForFile <= 20)
                {
                    throw new PathTooLongException(); // Tiny, unavoidable track filenames.
                }

                fileName = fileName.Substring(0, charactersForFile);
            }
            return fileName;
        }

        public override IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath,
            bool avoidDiskChecks, bool ensurePathWithinCurrentRoot)
        {
            var path = existingPath as IFilePath;
            return GetPlaylistPathOnDevice((IMusicPlaylist)mediaItem, path, false, avoidDiskChecks);
        }

        public override IFullPath PeekGetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath)
        {
            var path = existingPath as IFilePath;
            // Peeks pass avoidDiskChecks as false and do not record the chosen path.
            return GetPlaylistPathOnDevice((IMusicPlaylist)mediaItem, path, true, false);
        }

        private IFilePath GetPlaylistPathOnDevice(IMusicPlaylist playlist, IFilePath existingPath, bool peekOnly, bool avoidDiskChecks)
        {
            var playlistPath = _mediaRootPath.Combine<IFolderPath>("Playlists",
                                              string.Format("{0:x}",_libraryId.AsInt64));

            string normalizedPlaylistName = NormalizePlaylistName(playlist.Name, playlistPath, "m3u", true);
            IFilePath preferredPath = playlistPath.ChildFileWithExtension(normalizedPlaylistName, "m3u");
            // The validator gets the playlist's source location, the preferred path, any existing
            // path and the keys of _usedPaths, and returns the path to use.
            IFilePath pathToUse = _pathValidator.FindValidPath(playlist.Location.AsFilePath(), preferredPath,
                existingPath, false, avoidDiskChecks, _usedPaths.Keys);
            if (!peekOnly)
            {
                SetUsedPath(playlist.Id, pathToUse);
            }
            return pathToUse;
        }

    }
}
