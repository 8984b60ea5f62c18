/*
 * Chooses destination paths for pictures, videos and documents, and for lists of them, under the
 * import folders of the current media paths. SetCurrentMediaPaths must be called before
 * GetPathOnDevice, because every branch reads _currentMediaPaths. Single items are checked for
 * validity through a PathValidator, while lists get a folder path built directly without
 * validation.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.Docs;
	using Torrora.Media.Pictures;
	using Torrora.Media.Videos;
	using CalneVio.Services.Device;

	public class DesktopVisualMediaPathAssigner : IPathAssigner
	{
		private readonly PathValidator _pathValidator;

		/// <summary>
		/// Replaced wholesale by SetCurrentMediaPaths; while it is still null, GetPathOnDevice
		/// throws for every matching item type.
		/// </summary>
		private IMediaPaths _currentMediaPaths;

		public DesktopVisualMediaPathAssigner()
		{
			_pathValidator = new PathValidator(new PathNamer(), new ImportFileIdentityDetector());
		}

		public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, IFolderPath preferredParentFolder)
		{
			// Single items are tested before lists of the same kind, and any unrecognised type
			// yields null.
			var picture = mediaItem as IPicture;
			if (picture != null)
			{
				return GetPath(picture, _currentMediaPaths.PictureImportPath, preferredParentFolder);
			}

			var pictureList = mediaItem as IMediaItemList<IPicture>;
			if (pictureList != null)
			{
				return GetPath(pictureList, _currentMediaPaths.PictureImportPath);
			}

			var video = mediaItem as IVideo;
			if (video != null)
			{
				return GetPath(video, _currentMediaPaths.VideoImportPath, preferredParentFolder);
			}

			var videoList = mediaItem as IMediaItemList<IVideo>;
			if (videoList != null)
			{
				return GetPath(videoList, _currentMediaPaths.VideoImportPath);
			}

			var doc = mediaItem as IDocument;
			if (doc != null)
			{
				return GetPath(doc, _currentMediaPaths.DocumentImportPath, preferredParentFolder);
			}

			var docList = mediaItem as IMediaItemList<IDocument>;
			if (docList != null)
			{
				return GetPath(docList, _currentMediaPaths.DocumentImportPath);
			}

			return null;
		}

		/// <summary>
		/// Nothing is recorded here, so earlier assignments don't influence later ones.
		/// </summary>
		public void SetUsedPath(IMediaItem item, IFullPath existingPath)
		{
		}

		private IFullPath GetPath(IDiscreteMediaItem mediaItem, IFolderPath importPath, IFolderPath preferredParentFolder)
		{
			string path = mediaItem.FilePath.PathRelativeToRoot;
			// With a preferred parent only the bare file name is kept, as in "Trip\a.jpg" going to
			// "<preferred>\a.jpg". Without one, the whole root-relative path is appended under the
			// import folder, giving "<import>\Trip\a.jpg".
			IFilePath desired = (preferredParentFolder != null) ? preferredParentFolder.Combine<IFilePath>(mediaItem.FilePath.FileName) : importPath.Combine<IFilePath>(path);

			return _pathValidator.FindValidPath(mediaItem.FilePath, desired, null, true, false, ReadOnlyList<IFullPath>.Empty);
		}

		private IFullPath GetPath(IMediaItemList deviceAlbum, IFolderPath importPath)
		{
			// Virtual lists have no folder of their own on the device, so they get no path.
			if (deviceAlbum.IsVirtual)
			{
				return null;
			}

			// The list's root-relative path is mirrored under the import folder, and this folder
			// path isn't passed through the validator.
			string deviceItemName = ((IMediaItem)deviceAlbum).FullPathOrNull().PathRelativeToRoot;
			IFolderPath desired = importPath.Combine<IFolderPath>(deviceItemName);

			return desired;
		}

		public void SetCurrentMediaPaths(IMediaPaths mediaPaths)
		{
			this._currentMediaPaths = mediaPaths;
		}
	}
}
