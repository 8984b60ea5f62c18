/*
 * Builds the device path for a music track as an artist folder, an album folder and a file name
 * under the media root, fitting all three within the device path limit. Unknown artist or album
 * names become the configured unknown folder, and a multi-artist compilation goes under
 * Compilations. The candidate goes to the path validator, and GetPathOnDevice records the result
 * through SetUsedPath. Peeking is not supported for tracks.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination.Music
{
    public sealed class DeviceTrackPathAssigner : PathAssigner
    {
        private readonly string _unknownFolder;

        public DeviceTrackPathAssigner(string unknownFolder, IFolderPath musicFolderPath,
            IFileIdentityDetector fileIdentityDetector)
            : base(musicFolderPath,fileIdentityDetector)
        {
            _unknownFolder = unknownFolder;
        }


        private IFilePath DetermineTrackPathOnDevice(IMusicTrack track, IFilePath previousPath, bool avoidDiskChecks)
        {
            string artistName = _mediaRootPath.NormalizePathComponent(track.Album.ArtistName);
            string albumName = _mediaRootPath.NormalizePathComponent(track.Album.Name);
            string trackName = string.Empty;
            string trackExtension = string.Empty;
            if (track.Location != null)
            {
                trackName = track.Location.FileNameWithoutExtension;
                trackExtension = track.Location.FileExtension;
            }

            // The Compilations folder is used only when the artist is not Unknown.
            if (artistName == "Unknown")
            {
                artistName = _unknownFolder;
            }
            else if (track.Album.IsMultiArtistCompilation)
            {
                artistName = "Compilations";
            }

            if (albumName == "Unknown")
            {
                albumName = _unknownFolder;
            }

            int numRemainingCharacters = _maxPathLengthOnDeviceForCopying - 1; // Max path length doesn't include null terminator!

            // Get length of root path and 3 extra for separators.
            numRemainingCharacters -= _mediaRootPath.OriginalPath.Length;
            numRemainingCharacters -= 3;
            numRemainingCharacters -= TrackExtensionLength(trackExtension);
            // Fewer than 60 characters left for artist, album and name together throws.
            if (numRemainingCharacters < 60)
            {
                throw new InvalidOperationException();
            }

            // Truncate the directories to a third instead of a half because they could be longer than seven chars. The
            // track name is the most important part of the path.
            artistName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(artistName, numRemainingCharacters / 3));
            numRemainingCharacters -= artistName.Length;
            albumName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(albumName, numRemainingCharacters / 2));
            numRemainingCharacters -= albumName.Length;

            trackName = StringUtils.Truncate(trackName, numRemainingCharacters);

            IFolderPath albumFolderPath = _mediaRootPath.Combine<IFolderPath>(artistName, albumName);
            IFilePath preferredPath = albumFolderPath.ChildFileWithExtension(trackName, trackExtension);

            // The source location, the preferred path, the earlier path and the keys of _usedPaths
            // go to the validator, which returns the path to use.
            IFilePath chosenPath = _pathValidator.FindValidPath(track.Location.AsFilePath(), preferredPath, previousPath, true, avoidDiskChecks, _usedPaths.Keys);
            return chosenPath;
        }

        private int TrackExtensionLength(string trackExt)
        {
            // Counts the dot whether or not the extension carries one, so ".mp3" and "mp3" both
            // give 4.
            return trackExt.StartsWith(".") ? trackExt.Length : trackExt.Length + 1;
        }

        public override IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath,
            bool avoidDiskChecks, bool ensurePathWithinCurrentRoot)
        {
            var path = existingPath as IFilePath;
            return GetTrackPathOnDevice((IMusicTrack)mediaItem, path, avoidDiskChecks);
        }

        public override IFullPath PeekGetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath)
        {
            throw new NotSupportedException(); // Track won't be part of compatibility for device or roster mode.
        }

        private IFilePath GetTrackPathOnDevice(IMusicTrack track, IFilePath existingPath, bool avoidDiskChecks)
        {
            IFilePath pathToUse = DetermineTrackPathOnDevice(track, existingPath, avoidDiskChecks);
            // Each assigned track path is recorded against the track's id before it is returned.
            SetUsedPath(track.Id, pathToUse);
            return pathToUse;
        }
    }
}
