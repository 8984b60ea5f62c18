/*
 * Builds the destination of an album's "folder.jpg" as artist\album under the music root. Each
 * name is truncated so that the whole path stays inside the device's copy length limit. A
 * preferred parent folder bypasses the name building, and both routes end in the path validator.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.Music;

	public sealed class DeviceAlbumArtPathAssigner : PathAssigner
	{
		private readonly string _unknownFolder;

		public DeviceAlbumArtPathAssigner(string unknownFolder, IFolderPath mediaRootPath, IFileIdentityDetector fileIdentityDetector)
			: base(mediaRootPath, fileIdentityDetector)
		{
			_unknownFolder = unknownFolder;
		}

		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder)
		{
			IMusicAlbumArt albumArtItem = (IMusicAlbumArt)mediaItem;

			IFilePath desired;

			if (preferredParentFolder != null)
			{
				// A preferred parent skips all artist and album naming and the length budgeting
				// below.
				desired = preferredParentFolder.Combine<IFilePath>("folder.jpg");
			}
			else
			{
				desired = ConstructDesiredPath(albumArtItem);
			}

			IFilePath path = _pathValidator.FindValidPath(albumArtItem.FilePath, desired, null, true, avoidDiskChecks, ReadOnlyList<IFullPath>.Empty);

			return path;
		}

		private IFilePath ConstructDesiredPath(IMusicAlbumArt albumArtItem)
		{
			string artistName = _mediaRootPath.NormalizePathComponent(albumArtItem.Album.ArtistName);
			string albumName = _mediaRootPath.NormalizePathComponent(albumArtItem.Album.Name);

			// The normalized "Unknown" name is swapped for the configured unknown-folder name, and
			// multi-artist compilations share one artist folder.
			if (artistName == "Unknown")
			{
				artistName = _unknownFolder;
			}
			else if (albumArtItem.Album.IsMultiArtistCompilation)
			{
				// use shorter name for device display and compatibility
				artistName = "Compilations";
			}

			if (albumName == "Unknown")
			{
				albumName = _unknownFolder;
			}

			// With the limit of 253 and a 20-character root: 253 - 1 - 20 - 3 - 3 = 226
			// characters. The artist may then take up to 75, and the album up to half of what
			// remains.
			int maxPathComponentOverall = _maxPathLengthOnDeviceForCopying - 1;
			maxPathComponentOverall -= _mediaRootPath.OriginalPath.Length;

			// allow three characters for folders/folder.jpg, though 'folder.jpg' is not "." or "..")
			maxPathComponentOverall -= 3;
			maxPathComponentOverall -= 3;

			// With these numbers the budget drops below 60 once the root path exceeds 186
			// characters, and then no path is produced.
			if (maxPathComponentOverall < 60)
			{
				throw new System.InvalidOperationException();
			}

			// Truncation can leave a trailing dot, which is turned into an underscore.
			artistName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(artistName, maxPathComponentOverall / 3));

			maxPathComponentOverall -= artistName.Length;
			albumName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(albumName, maxPathComponentOverall / 2));

			IFolderPath parentPath = _mediaRootPath.Combine<IFolderPath>(artistName, albumName);

			IFilePath desired = parentPath.Combine<IFilePath>("folder.jpg");

			return desired;
		}
	}
}
