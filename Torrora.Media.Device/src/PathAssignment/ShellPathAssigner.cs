using System.Linq;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device.PathAssignment
{
	public class ShellPathAssigner : PathAssigner
	{
		private readonly IMediaPaths _mediaPaths;

		/// <summary>
		/// The media root and identity detector go only to the base class; folder choice here comes
		/// from mediaPaths alone.
		/// </summary>
		public ShellPathAssigner(IFolderPath mediaRootPath, IFileIdentityDetector fileIdentityDetector, IMediaPaths mediaPaths)
			: base(mediaRootPath, fileIdentityDetector)
		{
			_mediaPaths = mediaPaths;
		}

		/// <summary>
		/// Returns null when the item's location is not a file path; avoidDiskChecks and
		/// ensurePathWithinCurrentRoot are not read here.
		/// </summary>
		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder)
		{
			var itemFilePath = mediaItem.Location.FullPath as IFilePath;
			if (itemFilePath != null)
			{
				string preferredParentFolderName = null;
				string subfolderOfPreferredParent = null;

				// We're trying to preserve user defined sub folder hierarchy structure
				// (for example MyFolder1/MyFolder2)
				if (preferredParentFolder != null)
				{
					// Retain the preferred parent folder name at root level
					preferredParentFolderName = preferredParentFolder.FolderName;

					// Avoid matching an item to itself: We can't have items and folders with the same name in the same path
					if (!preferredParentFolder.Equals(itemFilePath.Parent))
					{
						// Compare preferredParentFolder to the item's parent folder, in order to determine
						// the path to that parent folder relative to preferredParentFolder
						subfolderOfPreferredParent = preferredParentFolder.GetRelativePath(((IFullPath)itemFilePath).Parent);
					}
				}

				// Determine path to the main folder related to the filetype
				IFolderPath mainFolderPathForFile = null;
				if (ConstantFileExtensions.SupportedPictureExtensions.Contains(itemFilePath.FileExtension))
				{
					mainFolderPathForFile = _mediaPaths.PictureFolderPath;
				}

				// The checks run in order without else, so an extension listed in several sets
				// takes the last match: documents win over videos, videos over pictures.
				if (ConstantFileExtensions.SupportedVideoExtensions.Contains(itemFilePath.FileExtension))
				{
					mainFolderPathForFile = _mediaPaths.VideoFolderPath;
				}

				if (ConstantFileExtensions.SupportedDocsExtensions.Contains(itemFilePath.FileExtension))
				{
					mainFolderPathForFile = _mediaPaths.DocumentsFolderPath;
				}

				// If we couldn't identify the file, place it in misc folder
				if (mainFolderPathForFile == null)
				{
					// Unrecognised extensions drop the preferred parent and relative subfolder, so
					// every misc file lands flat in one LinkDrop folder and same-named files from
					// different user folders map to the same path.
					return _mediaPaths.MiscFolderPath.CombineFolder("LinkDrop").CombineWithFileName(itemFilePath.FileName);
				}

				// Build the LinkDrop subfolder path
				return ((mainFolderPathForFile.CombineFolder("LinkDrop"))
					.CombineFolder(preferredParentFolderName))
					.CombineFolder(subfolderOfPreferredParent)
					.CombineWithFileName(itemFilePath.FileName);
			}

			return null;
		}
	}
}
