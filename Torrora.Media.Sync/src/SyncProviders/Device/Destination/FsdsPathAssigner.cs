#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;

#endregion

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
	/// <summary>
	/// Assigns device paths to files, lists and library folders, keeps names unique against used
	/// paths, and keeps full paths under the device length limit.
	/// </summary>
	public class FsdsPathAssigner : PathAssigner
	{
		/*** ATTRIBUTES ***/
		#region Fields

		protected readonly IDictionary<IMediaRef, IFullPath> _usedLibraryFolderPaths;

		private readonly bool _renameIfExists;
		private readonly MediaSource _mediaSource;
		private readonly ITransformBroker _transformBroker;
		private readonly bool _allowCollisions;

		#endregion

		/*** CONSTRUCTORS ***/
		#region Contructors and Destructor

		internal FsdsPathAssigner(IFolderPath folderPath, bool renameIfExists, MediaSource mediaSource, IFileIdentityDetector fileIdentityDetector,
			ITransformBroker transformBroker, bool allowCollisions)
			: base(folderPath, fileIdentityDetector)
		{
			_renameIfExists = renameIfExists;
			_mediaSource = mediaSource;
			_usedLibraryFolderPaths = new Dictionary<IMediaRef, IFullPath>();
			_transformBroker = transformBroker;
			_allowCollisions = allowCollisions;
		}

		#endregion
		/*** METHODS ***/
		#region Methods

		#region Public methods

		/// <summary>
		/// Key method to override for <see cref="PathAssigner"/> subclasses.  Returns a full path
		/// to where the item should go on the destination.
		/// </summary>
		public override IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot)
		{
			return GetFullPathOnDevice(mediaItem, existingPath, ensurePathWithinCurrentRoot, false);
		}

		private IFullPath GetFullPathOnDevice(IMediaItem mediaItem, IFullPath existingPath, bool ensurePathWithinCurrentRoot, bool peekOnly)
		{
			if (mediaItem is IFsdsFileItem)
			{
				IFilePath path = DetermineFileItemPathOnDestination((IFsdsFileItem) mediaItem, existingPath as IFilePath, ensurePathWithinCurrentRoot, peekOnly);
				// Files are recorded as used only on a real assignment; a peek leaves the state
				// unchanged.
				SetUsedPath(mediaItem.Id, path, peekOnly);
				return path;
			}
			if (mediaItem is IFsdsList)
			{
				IFsdsList list = (IFsdsList) mediaItem;
				// A list is placed at its folder's location and its own id is never recorded.
				IFolderPath folder = DetermineLibraryFolderPathOnDestination((ILibraryFolder) list.FolderPath, peekOnly);
				return folder;
			}
			if (mediaItem is ILibraryFolder)
			{
				IFolderPath folder = DetermineLibraryFolderPathOnDestination((ILibraryFolder) mediaItem, peekOnly);
				return folder;
			}
			throw new InvalidOperationException("Type must be a fsds-related IMediaItem, Type = " + mediaItem.GetType());
		}

		public override IFullPath PeekGetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath)
		{
			// During import, peeks ignore earlier library folder assignments so the path is built
			// fresh under the current root.
			bool ensurePathWithinCurrentRoot = _mediaSource == MediaSource.VideosImport ||
				_mediaSource == MediaSource.PicturesImport;

			return GetFullPathOnDevice(mediaItem, existingPath, ensurePathWithinCurrentRoot, true);
		}

		private void SetUsedPath(IMediaRef id, IFullPath existingPath, bool peekOnly)
		{
			if (!peekOnly)
			{
				SetUsedPath(id, existingPath);
			}
		}

		public override void SetUsedPath(IMediaRef id, IFullPath existingPath)
		{
			if (id is IntegerFsdsFileItemId)
			{
				base.SetUsedPath(id, existingPath);
			}
			else if (id is IntegerFsdsListId)
			{
				// Skip list paths because it will add unnecesary entries to the usedPaths list,
				// causing conflicts later if a folder and its sibling file have the same name.
				// (there is an assumption that all of the file items' directories will 
				// eventually be added to the usedPaths collection)
			}
			else if (id is IntegerLibraryFolderId)
			{
				base.SetUsedPath(id, existingPath);
				// Library folders go into both the base used-path set and the local map that
				// GetDesiredFolderPath reads.
				_usedLibraryFolderPaths[id] = existingPath;
			}
			else if (id is IntegerImportFolderId)
			{
				// Do nothing, the item is unnecessary
			}
			else
			{
				throw new InvalidOperationException("Type must be fileItem-related IntegerMediaId, Type = " + id.GetType());}
		}

		private IFilePath DetermineFileItemPathOnDestination(IFsdsFileItem fileItem, IFilePath previousPath, bool ignoreUsedLibraryPaths, bool peekOnly)
		{
			string filename = string.Empty;
			string extension = string.Empty;
			extension = GetFilenameAndExtension(fileItem.Id, fileItem.Location.AsFilePath(), extension, ref filename);

			IFolderPath folderPath = GetDesiredFolderPathForFileItem(fileItem, ignoreUsedLibraryPaths, peekOnly);
			try
			{
				// Worked example: limit 100, ".jpg" (4), folder path 60 chars: 99 - 4 - 60 - 1 =
				// 34 characters left for the file name.
				int finalAllowedPathLength = _maxPathLengthOnDeviceForCopying - 1; // Because max path length is not inclusive
				finalAllowedPathLength -= extension.Length;
				finalAllowedPathLength -= folderPath.OriginalPath.Length;

				// Seperator character
				finalAllowedPathLength -= 1;
				
				// Ensure that we will be able to create the full path essentially
				// truncating the filename if necessary.
				filename = StringUtils.Truncate(filename, finalAllowedPathLength);

				IFilePath desiredPath = folderPath.ChildFileWithExtension(filename, extension);
				// Collisions are resolved against every path already used, so two items never get
				// the same destination unless _allowCollisions permits it.
				IFilePath finalPath = _pathValidator.FindValidPath(fileItem.Location.AsFilePath(), desiredPath, previousPath, _allowCollisions, false, _usedPaths.Keys);
				return finalPath;
			}
			catch (PathTooLongException)
			{
				// Items whose path is too long are not synced.
				return null;
			}
		}

		/// <summary>
		/// If we're copying a video item and it requires transformation, then its extension will go into 
		/// .mp4, so this case requires  special handling.  In all other cases, we'll use the original extension.
		/// </summary>
		private string GetFilenameAndExtension(IMediaRef itemId, IFilePath filePath, string extension, ref string filename)
		{
			if (filePath != null)
			{
				filename = filePath.FileNameWithoutExtension;
				// FileExtension has no dot, so one is added; with a null location both name and
				// extension stay empty.
				extension = "." + filePath.FileExtension;
			}

			string replacementExtension = ".mp4";
			// The comparison ignores case, so an item already named ".MP4" keeps its own
			// extension.
			if ((_mediaSource == MediaSource.Videos) && (extension.ToUpperInvariant() != replacementExtension.ToUpperInvariant()) &&
				_transformBroker.IsTransformRequired(itemId, filePath, false) == TransformRequired.Required)
			{
				extension = replacementExtension;
			}
			return extension;
		}

		/// <summary>
		/// NOTE: This method does  not acutally check to see if a folder with this path already exists,
		/// its more of a "desired path"
		/// </summary>
		private IFolderPath DetermineLibraryFolderPathOnDestination(ILibraryFolder folder, bool peekOnly)
		{
			IList<ILibraryFolder> desiredFolderNames = new List<ILibraryFolder>();
			desiredFolderNames = GetDesiredFolderNames(desiredFolderNames, folder);

			IFolderPath desiredPath = GetDesiredFolderPath(desiredFolderNames, _mediaRootPath, false, peekOnly);
			return desiredPath;
		}

		private IFolderPath GetDesiredFolderPathForFileItem(IFsdsFileItem fileItem, bool ignoreUsedLibraryPaths, bool peekOnly)
		{
			IList<ILibraryFolder> desiredFolderNames = new List<ILibraryFolder>();
			desiredFolderNames = GetDesiredFolderNames(desiredFolderNames, fileItem.ParentLibraryFolder);

			IFolderPath desiredPath = GetDesiredFolderPath(desiredFolderNames, _mediaRootPath, ignoreUsedLibraryPaths, peekOnly);
			return desiredPath;
		}

		/// <summary>
		/// One assumption we rely on for library folder paths is that the user
		/// will not purposefully name 2 different paths in different cases, thinking
		/// their system is case-sensitive, or that the user will not rename a folder 
		/// to a name like "Track 01" and put 2 different files in there expecting to see 
		/// them as seperate.  If the user does this, we won't be able to find
		/// these items on the device since we only search for items based on folder path.
		/// </summary>
		private IFolderPath GetDesiredFolderPath(IList<ILibraryFolder> desiredFolderNames, IFolderPath desiredPath, bool ignoreUsedLibraryPaths, bool peekOnly)
		{
			for (int i = 0; i < desiredFolderNames.Count; i++)
			{
				ILibraryFolder desiredFolder = desiredFolderNames[i];

				if (desiredPath != null)
				{
					IFolderPath candidatePath = desiredPath.Combine<IFolderPath>(desiredFolder.Name);
					// A folder already placed keeps its earlier path, even if that path was
					// renamed, so every file in it ends up together.
					if (!ignoreUsedLibraryPaths && _usedLibraryFolderPaths.ContainsKey(desiredFolder.Id))
					{
						desiredPath = new FolderPath(_usedLibraryFolderPaths[desiredFolder.Id].OriginalPath);
						continue;
					}
					else if (base.IsPathUsed(candidatePath) && _mediaSource != MediaSource.PicturesImport && _mediaSource != MediaSource.VideosImport)
					{
						desiredPath = _pathNamer.GenerateName(candidatePath, _usedPaths.Keys) as IFolderPath;
					}
					else
					{
						desiredPath = candidatePath;
					}
				}

				if (desiredPath != null)
				{
					// Durring "_renameIfExists" being set to true, there is no checking to see whether the folder 
					// currentlly has contents, this may not be ideal (potential to merge 2 non-empty folders)
					// but I think the side effect is minimal....
					if (_renameIfExists && desiredPath.Exists)
					{
						// An existing empty folder is taken as it is; a non-empty one is renamed
						// when _renameIfExists is set.
						if (desiredPath.IsEmpty)
						{
							if (!peekOnly)
							{
								_usedLibraryFolderPaths[desiredFolder.Id] = desiredPath;
							}
							SetUsedPath(desiredFolder.Id, desiredPath, peekOnly);
							continue;
						}
						desiredPath = _pathNamer.GenerateName(desiredPath, _usedPaths.Keys) as IFolderPath;
					}
					if (!peekOnly)
					{
						_usedLibraryFolderPaths[desiredFolder.Id] = desiredPath;
					}
					SetUsedPath(desiredFolder.Id, desiredPath, peekOnly);
				}
			}
			// With an empty folder list this returns the root it was given; it is null if the root
			// was null.
			return desiredPath;
		}

		private IList<ILibraryFolder> GetDesiredFolderNames(IList<ILibraryFolder> list, ILibraryFolder currentFolder)
		{
			// 23 is room kept below the limit; at or past it, the whole chain is replaced by one
			// folder under the root.
			int insertPathTooLongLength = _maxPathLengthOnDeviceForCopying - 23 - 1;

			if (currentFolder.OriginalPath.Length >= insertPathTooLongLength)
			{
				list.Insert(0, FolderPathTooLongTruncate(currentFolder));
				return list;
			}

			// If importing pictures or videos, we don't want the root folder to even be included in the path
			if (!currentFolder.IsRootListFolder || ((_mediaSource != MediaSource.PicturesImport) && (_mediaSource != MediaSource.VideosImport)))
			{
				list.Insert(0, currentFolder);
			}

			if (!currentFolder.IsRootListFolder)
			{
				// Recursion inserts at index 0, so the list ends up ordered from root to leaf.
				GetDesiredFolderNames(list, currentFolder.ParentLibraryFolder);
			}
			return list;
		}

		/// <summary>
		/// This method will return a fake library folder to ensure that the media item belonging
		/// to this folder will end up on the root of the handset/sdcard.
		/// 
		/// NOTE: If this sync is a manual sync, the device's DirectoryHelper object will realize that this folder has the same name as
		/// other folders that have been deleted already, causing it to never be deleted, however it will be entirely renamed so
		/// devices don't have to worry.  If this sync is an automatic sync, the device's DirectoryHelper object won't even be initialized,
		/// and therefore, the folder wont' be able to be deleted, even though it has the same name as other folders deleted.
		/// but again, since it will be renamed, it won't be a big deal.
		/// </summary>
		private static ILibraryFolder FolderPathTooLongTruncate(IFolderPath currentFolder)
		{
			IFolderPath rootPath = currentFolder.RootFolderPath;
			IFolderPath folderPath = rootPath.Combine<IFolderPath>("FolderPathsTooLongToDisplay");
			ILibraryFolder libraryFolder = new LibraryFolder(folderPath, false);
			return libraryFolder;
		}

		#endregion

		#endregion
	}
}
