/*
 * Walks a folder tree to find folders holding files whose extensions match a given list, and
 * returns the results as a node tree, a sequence of folders, a sequence of files or a total byte
 * size. Each read of a folder first passes through IsAccessible, which lists the folder's children
 * and turns any exception into false, so unreadable folders are skipped instead of stopping the
 * walk. The recursive searches are lazy iterators built on ScanDirectory, so folders are read only
 * as the caller enumerates. GetTree and ScanFolderTree build nodes depth first and add a child
 * node only when it or one of its descendants holds a match.
 */
using System.IO;
using Torrora.Common.Filesystem;
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Media.Images.Model;
using static Torrora.Application.Logging.LogManager;

namespace Torrora.Media.Images.Utilities {

	/// <summary>
	/// Class to walk a directory tree, looking for folders with images
	/// </summary>
	public class ImageScanner {

		#region Public Methods

		/// <summary>
		/// Gets the image dirs tree.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="fileExtensions">The extensions.</param>
		/// <returns></returns>
		public static ImageDirectoryNode GetImageDirsTree(IFolderPath folder, IEnumerable<string> fileExtensions) {
			return GetTree(folder, fileExtensions);
		}

		/// <summary>
		/// Lists the folders in a directory where the folders have matching extensions.
		/// </summary>
		/// <param name="rootFolder">The folder.</param>
		/// <param name="topDirectoryOnly">Whether only the direct sub folders are evaluated.</param>
		/// <param name="fileExtensions">The extensions to be evaluated for existence.</param>
		/// <returns></returns>
		public static IEnumerable<ImageDirectory> GetImageDir(IFolderPath rootFolder, bool topDirectoryOnly, IEnumerable<string> fileExtensions) {
			// A null or missing root gives null, not an empty sequence, so callers must check.
			// With topDirectoryOnly only the direct children are tested and the root itself is
			// never returned, while the recursive path returns the root too if it holds matches.
			if ((rootFolder != null) && (rootFolder.Exists)) {
				return (topDirectoryOnly) ? GetImageDirectories(rootFolder, fileExtensions) : GetImageDirectoriesInclSubDirs(rootFolder, fileExtensions);
			}
			return null;
		}

		public static IEnumerable<IFilePath> GetMatchingFilesList(IFolderPath rootFolder, bool topDirectoryOnly, IEnumerable<string> fileExtensions) {
			// Unlike GetImageDir there is no null check on rootFolder here. True reads only the
			// root's own files, and false gathers files from the root and from every descendant
			// folder that holds matches.
			return (topDirectoryOnly) ? GetImageFiles(rootFolder, fileExtensions) : GetImageFilesInclSubDir(rootFolder, fileExtensions);
		}

		public static IEnumerable<IFilePath> GetMatchingFilesNameList(IFolderPath folder, bool topDirectoryOnly, IEnumerable<string> fileExtensions) {
			// Re-yielding wraps the result in an iterator, so no folder is read until the caller
			// starts enumerating.
			foreach (var imageFile in GetMatchingFilesList(folder, topDirectoryOnly, fileExtensions)) {
				yield return imageFile;
			}
		}

		public static long GetSizeOfFilesInDirectory(IFolderPath folder, bool topDirectoryOnly, IEnumerable<string> fileExtensions) {
			// -1 marks a missing folder, and an existing folder with no matches gives 0.
			long returnValue = -1;
			long size;

			if ((folder.Exists)) {
				returnValue = 0;
				try {
					foreach (IFilePath imageFile in GetMatchingFilesList(folder, topDirectoryOnly, fileExtensions)) {
						imageFile.TryGetFileSizeInBytes(FileInfoRefreshPolicy.QueryFileSystem, out size);
						returnValue += size;
					}
				} catch (Exception ex) {
					System.Console.WriteLine("Error: " + ex.Message);
				}
			} else {
				System.Console.WriteLine("invalid path");
			}

			return returnValue;
		}

		public static IEnumerable<IFilePath> GetImageFiles(IFolderPath folder, IEnumerable<string> fileExtensions) {
			if (IsAccessible(folder)) {
				return FolderPathExtensions.GetChildFilesWithExtensions(folder, fileExtensions);
			} else {
				// An inaccessible folder gives an empty list rather than null, so callers can
				// always enumerate the result.
				return ReadOnlyList<IFilePath>.Empty;
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Checks for directories containing images, starting at the given folder.
		/// </summary>
		/// <param name="rootFolder">The folder where the search starts.</param>
		/// <param name="fileExtensions">The image extensions to search.</param>
		/// <returns></returns>
		private static IEnumerable<IFolderPath> ScanForImageDirectories(IFolderPath rootFolder, IEnumerable<string> fileExtensions) {
			try {
				if (rootFolder.Exists) {
					return ScanDirectory(rootFolder, fileExtensions);
				}
			} catch (IOException ex) {
				System.Console.WriteLine(ex.StackTrace);
			}

			return new List<IFolderPath>();
		}

		/// <summary>
		/// Scans the folder and its sub folders and returns those that contain image files.
		/// </summary>
		/// <param name="folder">The folder to scan.</param>
		/// <param name="fExtensions">The file extensions to be evaluated.</param>
		/// <returns></returns>
		private static IEnumerable<IFolderPath> ScanDirectory(IFolderPath folder, IEnumerable<string> fExtensions) {
			// Pre-order: a folder is yielded before its descendants, and an inaccessible folder
			// prunes its whole subtree. For root (no images), root/A (images) and root/A/B
			// (images), the order is A, then A/B.
			if (IsAccessible(folder)) {
				if (ContainsImage(folder, fExtensions)) {
					yield return folder;
				}

				foreach (var childFolder in folder.GetChildFolders()) {
					foreach (var imagePath in ScanDirectory(childFolder, fExtensions)) {
						yield return imagePath;
					}
				}
			}
		}

		private static ImageDirectoryNode GetTree(IFolderPath folder, IEnumerable<string> fExtensions) {
			if (!IsAccessible(folder)) {
				// An inaccessible root still gives a node, with no files or children, rather than
				// null.
				return new ImageDirectoryNode(folder);
			}

			IEnumerable<IFilePath> images = GetImageFiles(folder, fExtensions);
			ImageDirectoryNode root = new ImageDirectoryNode(folder, images);

			// Child nodes are built before this node's files are added through AddFile.
			ScanFolderTree(root, fExtensions);

			foreach (IFilePath image in images) {
				root.AddFile(image);
			}

			return root;
		}

		private static void ScanFolderTree(ImageDirectoryNode root, IEnumerable<string> fExtensions) {
			if (!IsAccessible(root.Folder)) {
				return;
			}

			foreach (IFolderPath folder in root.Folder.GetChildFolders()) {
				// A child without direct matches is kept only if a descendant has some. Only the
				// first result is pulled from the lazy scan, so the search stops at the first
				// matching folder. For example, root/empty/deep/pic.png gives "empty" a node
				// because "deep" matches.
				if (!ContainsImage(folder, fExtensions)) {
					using (IEnumerator<IFolderPath> imageFolders = ScanForImageDirectories(folder, fExtensions).GetEnumerator()) {
						if (!imageFolders.MoveNext()) {
							continue;
						}
					}
				}

				IEnumerable<IFilePath> images = GetImageFiles(folder, fExtensions);
				ImageDirectoryNode newRoot = new ImageDirectoryNode(folder, images);

				// The node is attached to its parent before its own subtree is scanned.
				root.AddSubDirectoryNode(newRoot);
				ScanFolderTree(newRoot, fExtensions);

				foreach (IFilePath image in images) {
					newRoot.AddFile(image);
				}
			}
		}

		private static bool ContainsImage(IFolderPath folder, IEnumerable<string> fExtensions) {
			if (!IsAccessible(folder)) {
				return false;
			}
			// Any stops after the first matching file.
			return GetImageFiles(folder, fExtensions).Any();
		}

		private static IEnumerable<ImageDirectory> GetImageDirectoriesInclSubDirs(IFolderPath folder, IEnumerable<string> fExtensions) {
			foreach (IFolderPath imageFolder in ScanForImageDirectories(folder, fExtensions)) {
				yield return new ImageDirectory(imageFolder);
			}
		}

		private static IEnumerable<ImageDirectory> GetImageDirectories(IFolderPath folder, IEnumerable<string> fExtensions) {
			foreach (IFolderPath directory in folder.GetChildFolders()) {
				// The root itself is never tested here, only its direct children.
				if (IsAccessible(directory) && ContainsImage(directory, fExtensions)) {
					yield return new ImageDirectory(directory);
				}
			}
		}

		private static IEnumerable<IFilePath> GetImageFilesInclSubDir(IFolderPath folder, IEnumerable<string> fExtensions) {
			foreach (IFolderPath imageFolder in ScanForImageDirectories(folder, fExtensions)) {
				foreach (IFilePath path in GetImageFiles(imageFolder, fExtensions)) {
					yield return path;
				}
			}
		}

		private static bool IsAccessible(IFolderPath folder) {
			try {
				if (!folder.Exists) {
					return false;
				}

				// Listing every child forces the folder to be read, so a denied folder throws here
				// and is reported as not accessible. Any other exception, including a failed cast,
				// also yields false.
				foreach (IFullPath dir in folder.GetAllChildren()) {
					FullPath fullPath = (FullPath)dir;
				}
			} catch (UnauthorizedAccessException uaex) {
				Console.WriteLine("{0} cannot be accessed:  {1}", folder.OriginalPath, uaex.Message);
				return false;
			} catch (Exception ex) {
				Console.WriteLine("{0} cannot be accessed:  {1}", folder.OriginalPath, ex.Message);
				return false;
			}

			return true;
		}

		#endregion Private Methods

		#region Public Fields

		/// <summary>
		/// Lowercase extensions, written without a leading dot.
		/// </summary>
		public static readonly string[] FILE_EXTENSIONS = new[] {
															  "png",
															  "jpeg",
															  "jpg",
															  "gif",
															  "bmp"
															  };

		#endregion Public Fields
	}
}
