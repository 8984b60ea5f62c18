/*
 * Places music playlists as .m3u files in a "Playlists" folder under the music root. The playlist
 * name is first made file-safe and cut to fit the device path limit. Then the path validator picks
 * the final path, given the playlist's current location.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using System.IO;
	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.Music;

	public sealed class DevicePlaylistPathAssigner : PathAssigner
	{
		public DevicePlaylistPathAssigner(IFolderPath musicFolderPath, IFileIdentityDetector fileIdentityDetector) : base(musicFolderPath, fileIdentityDetector)
		{
		}


		private string NormalizePlaylistName(string name, IFolderPath playlistPath, string extension, bool respectMaxPath)
		{
			string playlistName = name;

			// Every character that the platform rejects in file names becomes an underscore.
			foreach (char invalidChar in __invalidChars.Keys)
			{
				playlistName = playlistName.Replace(invalidChar, '_');
			}

			IFilePath pathname = playlistPath.ChildFileWithExtension(playlistName, extension);

			// The length check and the truncation budget both use playlistPath, the folder the
			// playlist is written to.
			if (respectMaxPath && pathname.OriginalPath.Length >= _maxPathLengthOnDeviceForCopying)
			{
				// For a 30-character playlist folder and "m3u", the fixed cost is 30 + 1 + 3 + 1 =
				// 35, which leaves 253 - 1 - 35 = 217 characters for the name.
				int playlistPathRequirements = playlistPath.OriginalPath.Length + 1 /*\\*/ + extension.Length + 1 /*.*/;
				if (playlistPathRequirements >= _maxPathLengthOnDeviceForCopying - 1)
				{
					throw new PathTooLongException(playlistPath.OriginalPath);
				}

				int maxNameComponent = _maxPathLengthOnDeviceForCopying - 1 - playlistPathRequirements;
				// When 20 or fewer characters would remain for the name, an exception is thrown
				// instead of producing a cramped name.
				if (maxNameComponent <= 20)
				{
					throw new PathTooLongException();
				}

				playlistName = playlistName.Substring(0, maxNameComponent);
			}

			return playlistName;
		}

		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder)
		{
			return GetPlaylistPathOnDevice((IMusicPlaylist) mediaItem, false, avoidDiskChecks);
		}

		private IFilePath GetPlaylistPathOnDevice(IMusicPlaylist playlist, bool peekOnly, bool avoidDiskChecks)
		{
			IFolderPath playlistPath = _mediaRootPath.Combine<IFolderPath>("Playlists");

			// we want our normalized path to respect playlist device limits
			string playlistName = NormalizePlaylistName(playlist.Name, playlistPath, "m3u", true);

			IFilePath desiredPathname = playlistPath.ChildFileWithExtension(playlistName, "m3u");

			// The playlist's current file location, if it has one, is handed to the validator
			// along with the desired path.
			IFilePath existing = (playlist.Location != null) ? playlist.Location.FullPath as IFilePath : null;

			IFilePath path = _pathValidator.FindValidPath(existing, desiredPathname, null, false, avoidDiskChecks, ReadOnlyList<IFullPath>.Empty);

			// GetPathOnDevice always passes false for peekOnly, so the result is always recorded.
			if (!peekOnly)
			{
				SetUsedPath(playlist, path);
			}

			return path;
		}
	}
}
