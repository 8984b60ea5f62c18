/*
 * Computes a track's destination as artist\album\file under the music root. The artist, album and
 * file names are cut so the full path stays within the device copy limit, and the result is
 * recorded through SetUsedPath. The truncation gives the artist up to a third of the budget, then
 * the album up to half of what is left, and the track name gets the remainder.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.Music;

	public sealed class DeviceTrackPathAssigner : PathAssigner
	{
		private readonly string _unknownFolder;

		public DeviceTrackPathAssigner(string unknownFolder, IFolderPath musicFolderPath, IFileIdentityDetector fileIdentityDetector)
			: base(musicFolderPath, fileIdentityDetector)
		{
			_unknownFolder = unknownFolder;
		}

		private IFilePath DetermineTrackPathOnDevice(IMusicTrack track, bool avoidDiskChecks)
		{
			string artistName = _mediaRootPath.NormalizePathComponent(track.Album.ArtistName);
			string albumName = _mediaRootPath.NormalizePathComponent(track.Album.Name);

			// A track without a file path keeps empty name and extension, so only the folders are
			// built from metadata.
			string trackName = string.Empty;
			string trackExt = string.Empty;

			if (track.FilePath != null)
			{
				trackName = ((IDiscreteMediaItem)track).FilePath.FileNameWithoutExtension;
				trackExt = ((IDiscreteMediaItem)track).FilePath.FileExtension;
			}

			if (artistName == "Unknown")
			{
				artistName = _unknownFolder;
			}
			else if (track.Album.IsMultiArtistCompilation)
			{
				// use shorter name for device display and compatibility
				artistName = "Compilations";
			}

			if (albumName == "Unknown")
			{
				albumName = _unknownFolder;
			}

			// With a 30-character root and "mp3" counting as 4, the budget is 252 - 30 - 3 - 4 =
			// 215. The artist gets up to 71, leaving 144, the album up to 72, and the track name
			// up to the final 72.
			int maxPathComponentOverall = _maxPathLengthOnDeviceForCopying - 1;

			// root path length
			maxPathComponentOverall -= _mediaRootPath.OriginalPath.Length;

			// allow three characters for folders/track (though "track.ext" is not "." or "..")
			maxPathComponentOverall -= 3;

			// extension length
			maxPathComponentOverall -= TrackExtensionLength(trackExt);

			// A budget under 60 means the root path alone is too long, and an exception is thrown.
			if (maxPathComponentOverall < 60)
			{
				throw new System.InvalidOperationException();
			}

			artistName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(artistName, maxPathComponentOverall / 3));
			maxPathComponentOverall -= artistName.Length;

			albumName = StringUtils.ReplaceTrailingDotWithUnderscore(StringUtils.Truncate(albumName, maxPathComponentOverall / 2));
			maxPathComponentOverall -= albumName.Length;

			// The track name isn't given the trailing-dot replacement, because the extension
			// always follows it.
			trackName = StringUtils.Truncate(trackName, maxPathComponentOverall);

			IFolderPath trackFolderPath = _mediaRootPath.Combine<IFolderPath>(artistName, albumName);

			IFilePath desiredTrackPathname = trackFolderPath.ChildFileWithExtension(trackName, trackExt);

			IFilePath trackPath = _pathValidator.FindValidPath(track.FilePath, desiredTrackPathname, null, true, avoidDiskChecks, ReadOnlyList<IFullPath>.Empty);

			return trackPath;
		}

		/// <summary>
		/// The extension is counted with its separating dot, whether or not the stored string
		/// already starts with one.
		/// </summary>
		private int TrackExtensionLength(string trackExt)
		{
			if (!trackExt.StartsWith("."))
			{
				return trackExt.Length + 1;
			}
			return trackExt.Length;
		}

		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder)
		{
			IMusicTrack track = (IMusicTrack)mediaItem;

			return this.GetTrackPathOnDevice(track, avoidDiskChecks);
		}

		private IFilePath GetTrackPathOnDevice(IMusicTrack track, bool avoidDiskChecks)
		{
			IFilePath trackPath = DetermineTrackPathOnDevice(track, avoidDiskChecks);

			this.SetUsedPath(track, trackPath);

			return trackPath;
		}
	}
}
