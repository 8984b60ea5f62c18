#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

#endregion

namespace Torrora.Media.Sync.SyncProviders
{
	public class ImportResourceHelper
	{
		internal static IFilePath GetTransactionFilePath(MediaSource mediaSource, IntegerLibraryId libraryId, IFolderPath settingsFolder, IFolderPath importFolderPath)
		{
			// Only import sources use a file path tied to the import folder; with no import folder
			// they fall back to the library-wide file.
			if (mediaSource == MediaSource.PicturesImport || mediaSource == MediaSource.VideosImport)
			{
				if (importFolderPath != null)
				{
					return LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder, importFolderPath);
				}
			}
			return LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder);
		}

		internal static IEnumerable<ISyncTransactionDataAccess> GetDesktopImportTransactionFile(AccessorCachedTransactionFiles transactionCache, MediaSource mediaSource, IntegerLibraryId libraryId, IDriveInfo driveInfo, IFolderPath settingsFolder, IFolderPath importFolder)
		{
			List<ISyncTransactionDataAccess> transactionDatas = new List<ISyncTransactionDataAccess>();

			// First of all, we retrieve the active transaction file.
			IFilePath transactionFilePath =
				GetTransactionFilePath(mediaSource, libraryId, settingsFolder, importFolder);

			// Now retrieve and add the current transaction file
			transactionDatas.Add(transactionCache.GetDataAccess<SyncTransactionDataAccessForImport>(transactionFilePath, null));

			// Now retrieve and add inactive transaction files.
			transactionDatas.AddRange(GetInactiveTransactionData(transactionCache, libraryId, settingsFolder, transactionFilePath));

			return transactionDatas;
		}

		/// <summary>
		/// Obtain all the paths of the inactive transaction files found, excluding the currently active transaction file path.
		/// </summary>
		internal static IEnumerable<ISyncTransactionDataAccess> GetInactiveTransactionData(AccessorCachedTransactionFiles transactionCache, IntegerLibraryId libraryId, IFolderPath settingsFolder, IFilePath activeTransactionFilePath)
		{
			List<ISyncTransactionDataAccess> transactionDatas = new List<ISyncTransactionDataAccess>();
			foreach (IFilePath filePath in GetInactiveTransactionFilePaths(libraryId, settingsFolder, activeTransactionFilePath))
			{
				ISyncTransactionDataAccess da = transactionCache.GetDataAccess<SyncTransactionDataAccessForImport>(filePath, null);
				// Grab the synced item count in order to trigger the loading of the 
				// transactions, so we don't get out of date results in the size methods.
				da.GetSyncedItemCount(DataAccessPolicy.Load);
				transactionDatas.Add(da);
			}
			return transactionDatas;
		}

		private static IEnumerable<IFilePath> GetInactiveTransactionFilePaths(IntegerLibraryId libraryId, IFolderPath settingsFolder, IFilePath activeTransactionFilePath)
		{
			string partialFilename = LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder).FileNameWithoutExtension;
			IEnumerable<IFilePath> filePaths = settingsFolder.GetChildFilesWithExtensions(partialFilename, "fenreto");
			// Matching is by file name prefix, and the active file is left out so it is never
			// counted twice.
			return filePaths.Where(filePath => filePath.FileName.StartsWith(partialFilename) && !filePath.Equals(activeTransactionFilePath));
		}
	}
}
