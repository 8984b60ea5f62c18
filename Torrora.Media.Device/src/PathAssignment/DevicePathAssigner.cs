/*
 * Routes each media item to the assigner responsible for its type, each rooted at its own folder
 * of the supplied media paths. Tracks, album art and playlists share the music folder, pictures,
 * videos and documents each get an FsdsPathAssigner, and shell items go under the home folder.
 * Aggregate music views and all-media playlists are refused with null before any routing, and
 * SetUsedPath is forwarded through the same routing.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using Torrora.Common.Filesystem;
	using Torrora.Media.Docs;
	using Torrora.Media.FileSystem;
	using Torrora.Media.Music;
	using Torrora.Media.Pictures;
	using Torrora.Media.Videos;

	public class DevicePathAssigner : IPathAssigner
	{
		/// <summary>
		/// The type-specific assigners are exposed so callers can reach them directly, for example
		/// to adjust one of them.
		/// </summary>
		public ShellPathAssigner ShellPathAssigner { get; private set; }

		public FsdsPathAssigner PicturePathAssigner { get; private set; }

		public FsdsPathAssigner VideoPathAssigner { get; private set; }

		public FsdsPathAssigner DocsPathAssigner { get; private set; }

		private readonly DevicePlaylistPathAssigner _devicePlaylistPathAssigner;

		private readonly DeviceTrackPathAssigner _deviceTrackPathAssigner;

		private readonly DeviceAlbumArtPathAssigner _deviceAlbumArtPathAssigner;

		public DevicePathAssigner(IMediaPaths mediaPaths)
		{
			// pass in a custom name to use for our unknown entries (for device only)
			this._deviceTrackPathAssigner = new DeviceTrackPathAssigner("Unknown", mediaPaths.MusicFolderPath, new MusicTrackFileIdentityDetector());
			this._deviceAlbumArtPathAssigner = new DeviceAlbumArtPathAssigner("Unknown", mediaPaths.MusicFolderPath, new MusicTrackFileIdentityDetector());

			this.ShellPathAssigner = new ShellPathAssigner(mediaPaths.HomeFolderPath, new FileExistsFileIdentityDetector(), mediaPaths);
			this.PicturePathAssigner = new FsdsPathAssigner(mediaPaths.PictureFolderPath, new FileExistsFileIdentityDetector(), true);
			this.VideoPathAssigner = new FsdsPathAssigner(mediaPaths.VideoFolderPath, new FileExistsFileIdentityDetector(), true);
			this.DocsPathAssigner = new FsdsPathAssigner(mediaPaths.DocumentsFolderPath, new FileExistsFileIdentityDetector(), true);
			this._devicePlaylistPathAssigner = new DevicePlaylistPathAssigner(mediaPaths.MusicFolderPath, new FileExistsFileIdentityDetector());
		}

		public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, IFolderPath preferredParentFolder)
		{
			// Albums, artists, genres and the Fsds all-items list are views over other items and
			// have no file of their own to place.
			if (mediaItem is IMusicAlbum || mediaItem is IMusicArtist || mediaItem is IMusicGenre || mediaItem is FsdsAllItemsList)
			{
				return null;
			}

			if (mediaItem is IMusicPlaylist)
			{
				var plalylist = (IMusicPlaylist) mediaItem;
				// An all-media playlist is likewise a view, so it gets no .m3u file.
				if (plalylist.IsAllMediaList)
				{
					return null;
				}
			}


			IPathAssigner pathAssigner = GetPathAssignerForMediaItem(mediaItem);
			if (pathAssigner == null)
			{
				return null;
			}

			return pathAssigner.GetPathOnDevice(mediaItem, avoidDiskChecks, preferredParentFolder);
		}

		public void SetUsedPath(IMediaItem item, IFullPath existingPath)
		{
			// An item of a type that GetPathAssignerForMediaItem does not map has nothing to record.
			IPathAssigner pathAssigner = this.GetPathAssignerForMediaItem(item);
			if (pathAssigner == null)
			{
				return;
			}
			pathAssigner.SetUsedPath(item, existingPath);
		}

		private IPathAssigner GetPathAssignerForMediaItem(IMediaItem mediaItem)
		{
			// The order of checks matters: a shell item that also implements a picture, video or
			// document interface still goes to the shell assigner, because that check runs first.
			if (mediaItem is IDesktopShellMediaItem)
			{
				return this.ShellPathAssigner;
			}
			if (mediaItem is IMusicTrack)
			{
				return _deviceTrackPathAssigner;
			}
			if (mediaItem is IPicture || mediaItem is IPictureList)
			{
				return this.PicturePathAssigner;
			}
			if (mediaItem is IVideo || mediaItem is IVideoList)
			{
				return this.VideoPathAssigner;
			}
			if (mediaItem is IDocument || mediaItem is IDocsList)
			{
				return this.DocsPathAssigner;
			}
			if (mediaItem is IMusicPlaylist)
			{
				return _devicePlaylistPathAssigner;
			}
			if (mediaItem is IMusicAlbumArt)
			{
				return _deviceAlbumArtPathAssigner;
			}
			// Types not matched here make both GetPathOnDevice and SetUsedPath return without
			// doing anything.
			return null;
		}
	}
}
