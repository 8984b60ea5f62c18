/*
 * Assigns device paths for file-system items: file items become files, lists and library folders
 * become folders. These sit under a preferred parent or under a folder named after the source's
 * root, mirroring the source's relative layout. File names are cut to the device copy limit. A
 * parent folder that is itself too long is collapsed into a shared overflow folder. Paths are
 * recorded only for file items, and only when not peeking.
 */
namespace Torrora.Media.Device.PathAssignment
{
	using System;
	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.FileSystem;

	public class FsdsPathAssigner : PathAssigner
	{
		/// <summary>
		/// Passed to the validator as its collision flag for file items; DevicePathAssigner always
		/// sets it to true.
		/// </summary>
		private readonly bool _allowCollisions;

		public FsdsPathAssigner(IFolderPath mediaRootPath, IFileIdentityDetector fileIdentityDetector, bool allowCollisions)
			: base(mediaRootPath, fileIdentityDetector)
		{
			_allowCollisions = allowCollisions;
		}

		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot, IFolderPath preferredParentFolder)
		{
			return this.GetFullPathOnDevice(mediaItem, false, preferredParentFolder);
		}

		private IFullPath GetFullPathOnDevice(IMediaItem mediaItem, bool peekOnly, IFolderPath preferredParentFolder)
		{
			// File items get a validated file path, which is also recorded unless the caller is
			// only peeking.
			if (mediaItem is IFsdsFileItem)
			{
				IFilePath path = DetermineFileItemPathOnDestination((IFsdsFileItem)mediaItem, preferredParentFolder);
				SetUsedPath(mediaItem, path, peekOnly);
				return path;
			}

			if (mediaItem is IFsdsList)
			{
				var folder = (IFsdsList)mediaItem;

				// intentionally skip paths assignment for all items
				if (folder.IsAllMediaList || folder.IsVirtual)
				{
					return null;
				}

				return DetermineLibraryFolderPathOnDestination(folder, preferredParentFolder);
			}

			if (mediaItem is ILibraryFolder)
			{
				var folder = (ILibraryFolder)mediaItem;
				return DetermineLibraryFolderPathOnDestination(folder, preferredParentFolder);
			}
			// Any other item type is a caller error and throws instead of returning null.
			throw new InvalidOperationException("Type must be a fsds-related IMediaItem, Type = " + mediaItem.GetType());
		}

		private void SetUsedPath(IMediaItem mediaItem, IFullPath existingPath, bool peekOnly)
		{
			if (!peekOnly)
			{
				SetUsedPath(mediaItem, existingPath);
			}
		}

		/// <summary>
		/// Only file items are recorded in the base; folder-like items are accepted silently, and
		/// any other type throws.
		/// </summary>
		public override void SetUsedPath(IMediaItem item, IFullPath existingPath)
		{
			if (item is IFsdsFileItem)
			{
				base.SetUsedPath(item, existingPath);
				return;
			}
			if (item is IFsdsList)
			{
				return;
			}
			if (item is ILibraryFolder)
			{
				return;
			}
			throw new InvalidOperationException("Type must be fileItem-related IntegerMediaId, Type = " + item.GetType());
		}

		private IFilePath DetermineFileItemPathOnDestination(IFsdsFileItem fileItem, IFolderPath preferredParentFolder)
		{
			string filename = "";
			// The extension comes back with its leading dot, or empty when the item has no file
			// path.
			string extension = this.GetFilenameAndExtension(fileItem.FilePath, out filename);

			IFolderPath parentPath;
			if (preferredParentFolder != null)
			{
				parentPath = preferredParentFolder;
			}
			else
			{
				// Without a preferred parent, the file's source folder is mirrored under a folder
				// named after its source root; the item's owner must be an IFsdsList for this
				// cast.
				parentPath = GetDesiredFolderPath(((IFsdsList)fileItem.Owner).RootFolderPath, fileItem.ParentLibraryFolder);
			}
			parentPath = FixFolderLength(parentPath);

			// With the limit of 253, a ".jpg" extension and a 40-character parent, the name can
			// keep 252 - 4 - 40 - 1 = 207 characters.
			int maxPathComponentOverall = _maxPathLengthOnDeviceForCopying - 1;

			// extension length
			maxPathComponentOverall -= extension.Length;

			// root path length
			maxPathComponentOverall -= parentPath.OriginalPath.Length;

			// leading '\\' before the filename
			maxPathComponentOverall -= 1;

			filename = StringUtils.Truncate(filename, maxPathComponentOverall);

			IFilePath desiredPathname = parentPath.ChildFileWithExtension(filename, extension);

			IFilePath filePath = this._pathValidator.FindValidPath(fileItem.FilePath, desiredPathname, null, this._allowCollisions, false, ReadOnlyList<IFullPath>.Empty);

			return filePath;
		}

		private IFolderPath GetDesiredFolderPath(ILibraryFolder rootedPath, IFolderPath parentPath)
		{
			var rootName = GetRootFolderName(rootedPath);

			IFolderPath desiredFolderPath;
			// Files directly in the source root go straight into the root-named folder, while
			// deeper files also keep their path relative to the root.
			if (rootedPath.Equals(parentPath))
			{
				desiredFolderPath = this._mediaRootPath.Combine<IFolderPath>(rootName);
			}
			else
			{
				var relativePath = rootedPath.GetRelativePath(parentPath);
				desiredFolderPath = this._mediaRootPath.Combine<IFolderPath>(rootName, relativePath);
			}
			return desiredFolderPath;
		}

		private static string GetRootFolderName(ILibraryFolder rootedPath)
		{
			string label = rootedPath.Name;
			// A drive root is named after its volume label, or failing that after the part of its
			// path before the colon, so "D:\" becomes "D".
			if (rootedPath.IsRoot)
			{
				// The drive information is refreshed, waiting for it to finish, before its label
				// is read.
				var driveInfo = rootedPath.Volume.GetDriveInfo(DriveRefreshPolicy.ForceRefreshAndWait);
				string volumeLabel = (driveInfo != null) ? driveInfo.VolumeLabel : null;
				if (string.IsNullOrWhiteSpace(volumeLabel))
				{
					string pathname = ((IFullPath)rootedPath.Volume.RootFolder).OriginalPath;
					// When the root path contains no ':', the folder name is kept.
					int colonIndex = pathname.IndexOf(":");
					if (colonIndex >= 0)
					{
						label = pathname.Substring(0, colonIndex);
					}
				}
				else
				{
					label = volumeLabel;
				}
			}
			return label;
		}

		private string GetFilenameAndExtension(IFilePath filePath, out string filename)
		{
			string extension = "";
			filename = "";
			if (filePath != null)
			{
				filename = filePath.FileNameWithoutExtension;
				extension = "." + filePath.FileExtension;
			}
			return extension;
		}

		private IFolderPath DetermineLibraryFolderPathOnDestination(IFsdsList folder, IFolderPath preferredParentFolder)
		{
			IFolderPath destination;
			if (preferredParentFolder != null)
			{
				// A list under a preferred parent keeps only its own folder name, whereas without
				// one its whole position relative to the source root is mirrored.
				destination = preferredParentFolder.Combine<IFolderPath>(((IFolderPath)folder.FolderPath).FolderName);
			}
			else
			{
				destination = this.GetDesiredFolderPath(folder.RootFolderPath, folder.FolderPath);
			}

			return destination;
		}

		private IFolderPath DetermineLibraryFolderPathOnDestination(ILibraryFolder folder, IFolderPath preferredParentFolder)
		{
			IFolderPath destination;
			if (preferredParentFolder != null)
			{
				destination = preferredParentFolder.Combine<IFolderPath>(folder.FolderName);
			}
			else
			{
				destination = this._mediaRootPath.Combine<IFolderPath>(folder.FolderName);
			}

			return destination;
		}

		/// <summary>
		/// Parent folder path + trailing '\\'+ 20 characters for filename requirement. +2 for leading and trailing '\\'
		/// </summary>
		private IFolderPath FixFolderLength(IFolderPath currentFolder)
		{
			// 253 - 23 - 1 = 229, so a parent folder path of 229 characters or more is replaced
			// before file names are budgeted.
			int folderMaxRequirement = _maxPathLengthOnDeviceForCopying - 23 - 1;
			if (currentFolder.OriginalPath.Length >= folderMaxRequirement)
			{
				return this.FolderPathTooLongTruncate(currentFolder);
			}
			return currentFolder;
		}

		private ILibraryFolder FolderPathTooLongTruncate(IFolderPath currentFolder)
		{
			// Every file whose folder is too long ends up in one "FolderPathsTooLongToDisplay"
			// folder, built from the path GetPathAtLevel returns for level 1. This can make file
			// names collide, and it is left to the path validator to resolve.
			IFolderPath parentFolderPath = currentFolder.GetPathAtLevel(1);
			IFolderPath tooLongFolderPath = parentFolderPath.Combine<IFolderPath>("FolderPathsTooLongToDisplay");
			return new LibraryFolder(tooLongFolderPath, false);
		}
	}
}
