/*
 * Groups media by the device folder that holds its file, so that each affected folder's BBThumbs
 * data can be rebuilt once. GetDeselectedMedia maps media that the selector reports as unselected,
 * and that is still on the device, to its existing file, keyed by parent folder. GetItemsByFolder
 * does the same for selected items using their assigned destination paths.
 * GetDistinctBbThumbsFolders then merges the folder keys of both maps into one list. The
 * properties pass through the providers' device, selector, content and assigned paths, and the two
 * subsets handed in at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
	internal class BbThumbsHelper
	{
		private readonly ISyncDestinationProvider _destinationProvider;
		private readonly ISyncSourceProvider _sourceProvider;

		/// <summary>
		/// Unselected media on the device, keyed by folder and then by media, in the shape
		/// GetDeselectedMedia builds; it is stored as given and not rebuilt here.
		/// </summary>
		private readonly IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> _deselectedSubsetOfMediaItems;
		private readonly IDictionary<IMediaRef, IMediaItem> _selectedSubsetOfMediaItems;
		private readonly ISyncSet _syncSetOfQueuedItems;

		internal BbThumbsHelper(IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> deselectedSubsetOfMediaItems,
			IDictionary<IMediaRef, IMediaItem> selectedSubsetOfMediaItems, ISyncDestinationProvider destinationProvider, ISyncSourceProvider sourceProvider,
			ISyncSet syncSetOfQueuedItems)
		{
			_deselectedSubsetOfMediaItems = deselectedSubsetOfMediaItems;
			_selectedSubsetOfMediaItems = selectedSubsetOfMediaItems;
			_destinationProvider = destinationProvider;
			_sourceProvider = sourceProvider;
			_syncSetOfQueuedItems = syncSetOfQueuedItems;
		}

		internal IGallaViaInfo Device { get { return _destinationProvider.Device; } }

		internal IMediaSelector Selector { get { return _sourceProvider.Selector; } }

		internal ISyncDestinationProvider DestinationProvider { get { return _destinationProvider; } }

		internal IDestinationContent DestinationContent { get { return _destinationProvider.Content; } }

		internal IDestinationAssignedPaths AssignedPaths { get { return _destinationProvider.AssignedPaths; } }

		internal IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> DeselectedSubsetOfMediaItems
		{
			get { return _deselectedSubsetOfMediaItems; }
		}

		internal IDictionary<IMediaRef, IMediaItem> SelectedSubsetOfMediaItems
		{
			get { return _selectedSubsetOfMediaItems; }
		}

		/// <summary>
		/// Only items of type T are considered. T items that the destination content does not list,
		/// or that have no file path there, are skipped. A folder gets its inner dictionary when
		/// first seen, and Add throws if the same item reaches the same folder twice.
		/// </summary>
		internal IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> GetDeselectedMedia<T>() where T : class, IMediaRef
		{
			IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> itemsByFolder = new Dictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>>();

			IEnumerable<IMediaRef> unSelectedMedia = Selector.GetUnSelectedMediaIds();
			foreach (IMediaRef item in unSelectedMedia)
			{
				T typedItem = item as T;
				if (typedItem == null) continue;

				// only handle media that is on the device.
				IEnumerable<T> mediaOnDevice = DestinationContent.GetExistingMediaIds<T>();
				if (!mediaOnDevice.Contains(typedItem))
				{
					continue;
				}

				IFilePath existingPath = DestinationContent.GetExistingPathForMedia(item) as IFilePath;

				if (existingPath == null)
				{
					// if its null then nothing to deselect, just continue.
					continue;
				}

				// Keying by parent folder lets GetDistinctBbThumbsFolders work on whole folders.
				IFolderPath folderKey = existingPath.Parent;
				IDictionary<IMediaRef, IFilePath> mapping;

				if (!itemsByFolder.TryGetValue(folderKey, out mapping))
				{
					itemsByFolder.Add(folderKey, new Dictionary<IMediaRef, IFilePath>());
				}
				itemsByFolder[folderKey].Add(item, existingPath);
			}
			return itemsByFolder;
		}

		/// <summary>
		/// Items with no assigned file path are logged by their original path and left out. Because
		/// this method assigns through the indexer, a repeated item keeps its last path instead of
		/// throwing as in GetDeselectedMedia.
		/// </summary>
		internal IDictionary<IFolderPath, IDictionary<IMediaItem, IFilePath>> GetItemsByFolder(IEnumerable<IMediaItem> items)
		{
			IDictionary<IFolderPath, IDictionary<IMediaItem, IFilePath>> itemsByFolder = new Dictionary<IFolderPath, IDictionary<IMediaItem, IFilePath>>();

			foreach (IMediaItem item in items)
			{
				IFilePath filePath = AssignedPaths.GetAssignedPathForMediaItem(item) as IFilePath;
				if (filePath == null)
				{
					LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, string.Format("Null assigned path for item: {0}", item.Location.OriginalPath));
					continue;
				}

				IFolderPath folderKey = filePath.Parent;
				IDictionary<IMediaItem, IFilePath> mapping;

				if (!itemsByFolder.TryGetValue(folderKey, out mapping))
				{
					mapping = new Dictionary<IMediaItem,IFilePath>();
					itemsByFolder[folderKey] = mapping;
				}
				mapping[item] = filePath;
			}
			return itemsByFolder;
		}

		/// <summary>
		/// A selected folder counts only when the queued sync set also lists it as a BbThumbs
		/// folder, while every deselected folder counts. Selected folders come first and each
		/// folder appears once; for example, selected {A, B}, sync set {B, C} and deselected {B, D}
		/// give [B, D].
		/// </summary>
		internal IList<IFolderPath> GetDistinctBbThumbsFolders(IDictionary<IFolderPath, IDictionary<IMediaItem, IFilePath>> selectedItems, IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> deselectedItems)
		{
			IList<IFolderPath> distinctFoldersToChangeBbThumbsFor = new List<IFolderPath>();

			foreach (IFolderPath queuedItem in selectedItems.Keys)
			{
				// First check the folders transfer set.
				IList<IFolderPath> transferSetPaths = _syncSetOfQueuedItems.GetBbThumbsFolders().ToList();
				if (transferSetPaths.Contains(queuedItem))
				{
					distinctFoldersToChangeBbThumbsFor.Add(queuedItem);
				}
			}

			foreach (IFolderPath deSelectedItem in deselectedItems.Keys)
			{
				// This check keeps a folder that appears in both maps from being listed twice.
				if (!distinctFoldersToChangeBbThumbsFor.Contains(deSelectedItem))
				{
					distinctFoldersToChangeBbThumbsFor.Add(deSelectedItem);
				}
			}
			return distinctFoldersToChangeBbThumbsFor;
		}
	}
}
