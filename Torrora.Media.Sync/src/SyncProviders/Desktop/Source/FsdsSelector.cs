using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Source;
using Torrora.Media.Common;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
	/// <summary>
	/// Fsds implemntation of media selector. Abstract class with protected methods
	/// to be implemented by subclasses.
	/// </summary>
	public abstract class FsdsSelector : MediaSelector<DataSource>
	{
		#region Protected data members

		/// <summary>
		/// Represents the list of selected ItemIds and their child
		/// selection count.
		/// </summary>
		protected readonly Dictionary<IMediaRef, int> _fileItemSelection;

		/// <summary>
		/// Represents the list of selected list Ids.
		/// </summary>
		protected readonly Dictionary<IntegerFsdsListId, bool> _listSelection;

		/// <summary>
		/// Represents the list of selected library folder Ids and their
		/// child selection count.
		/// </summary>
		protected readonly Dictionary<IMediaRef, int> _libraryFolderSelection;

		/// <summary>
		/// Represents the list of orphaned items if in an initialized state.
		/// </summary>
		protected IDictionary<IMediaRef, OrphanedFsdsItemData> _orphanedItems;

		/// <summary>
		/// Represents the list of orphaned library folders if in an initialized state.
		/// </summary>
		protected IDictionary<IMediaRef, OrphanedFsdsItemData> _orphanedLibraryFolders;

		protected readonly object _lockObject = new object();
		#endregion // Protected Data Members

		#region Constructors

		internal FsdsSelector(DataSource source)
			: base(source)
		{
			_fileItemSelection = new Dictionary<IMediaRef, int>();
			_listSelection = new Dictionary<IntegerFsdsListId, bool>();
			_libraryFolderSelection = new Dictionary<IMediaRef, int>();
			_orphanedItems = new Dictionary<IMediaRef, OrphanedFsdsItemData>();
			_orphanedLibraryFolders = new Dictionary<IMediaRef, OrphanedFsdsItemData>();
		}

		#endregion // Constructors

		#region Public Methods

		/// <summary>
		/// Initializes the selector with the given contents on the destination.
		/// </summary>
		/// <param name="destinationProvider">The destination media provider</param>
		public override void InitializeWithDestinationContents(ISyncDestinationProvider destinationProvider)
		{
			Validate.NotDisposed(this);
			Validate.ParamNotNull(destinationProvider, "destinationProvider");
			Validate.AssertNotNull( destinationProvider.Content );

			IDestinationContent content = destinationProvider.Content;

			// Clear takes the lock on its own, so it runs before the lock below. Between the two
			// steps another thread may see an empty selection.
			Clear();
			lock (_lockObject)
			{
				// The subclass fills in orphans and initial counts for files and folders before
				// anything is selected, so SelectItem below starts from those counts.
				InitializeItemAndFolderSelections<IntegerFsdsFileItemId>(content, _orphanedItems, _fileItemSelection);
				InitializeItemAndFolderSelections<IntegerLibraryFolderId>(content, _orphanedLibraryFolders, _libraryFolderSelection);
				foreach (IntegerFsdsListId mediaId in content.GetExistingMediaIds<IntegerFsdsListId>())
				{
					IFsdsList list = Source.Library[mediaId] as IFsdsList;
					// A list on the destination but absent from the library is still recorded as
					// unselected, so it is reported by GetUnSelectedMediaIds.
					if (list == null)
					{
						_listSelection[mediaId] = false;
						continue;
					}
					// Events are suppressed during initialization. Callers use NotifyListeners to
					// publish the resulting state.
					SelectItem(list, false, false);
				}
				foreach (IntegerFsdsFileItemId mediaId in content.GetExistingMediaIds<IntegerFsdsFileItemId>())
				{
					IFsdsFileItem item = Source.Library[mediaId] as IFsdsFileItem;
					if (item != null)
					{
						SelectItem(item, false, false);
					}
				}
			}
			// Set outside the lock, after every collection is filled.
			_isInitialized = true;
		}

		protected abstract void InitializeItemAndFolderSelections<TFileItem>( IDestinationContent content, IDictionary<IMediaRef, OrphanedFsdsItemData> orphans, IDictionary<IMediaRef, int> selections ) where TFileItem : class, IMediaRef;

		/// <summary>
		/// Removes all selection data.
		/// </summary>
		public override void Clear()
		{
			Validate.NotDisposed(this);
			lock (_lockObject)
			{
				_listSelection.Clear();
				_fileItemSelection.Clear();
				_libraryFolderSelection.Clear();
				_orphanedItems.Clear();
				_orphanedLibraryFolders.Clear();
			}
		}

		/// <summary>
		/// Notifies listeners of all selection changes.
		/// </summary>
		public override void NotifyListeners()
		{
			Validate.NotDisposed(this);
			SelectionChangedEventArgs selectionChanged = new SelectionChangedEventArgs();
			selectionChanged.ItemsSelected(GetSelectedMediaItems<ILibraryFolder>());
			selectionChanged.ItemsSelected(GetSelectedMediaItems<IFsdsList>());
			selectionChanged.ItemsSelected(GetSelectedMediaItems<IFsdsFileItem>());
			selectionChanged.ItemsDeselected(GetDeSelectedMediaItems<ILibraryFolder>());
			selectionChanged.ItemsDeselected(GetDeSelectedMediaItems<IFsdsList>());
			selectionChanged.ItemsDeselected(GetDeSelectedMediaItems<IFsdsFileItem>());
			selectionChanged.ChangeThrottled = false;

			RaiseSelectionChanged(selectionChanged);
		}

		/// <summary>
		/// Count of the number of selected lists.
		/// </summary>
		public override int Count
		{
			get
			{
				Validate.NotDisposed(this);

				int result = 0;
				Dictionary<IntegerFsdsListId, bool> localCopy;
				lock (_lockObject)
				{
					// The dictionary is copied under the lock and then counted outside it, so
					// other threads are not blocked during the loop.
					localCopy = new Dictionary<IntegerFsdsListId, bool>(_listSelection);
				}
				foreach (bool selectedListOnDestination in localCopy.Values)
				{
					if (selectedListOnDestination)
					{
						result++;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Returns true if the passed in item is selected.
		/// </summary>
		/// <param name="item">Item to check the selection status of.</param>
		/// <returns>True if the item is selected and false if it is not.</returns>
		public override bool IsSelected(IMediaItem item)
		{
			Validate.NotDisposed(this);
			if (item == null)
				return false;

			bool isMediaSelected;
			if (item is IFsdsList)
			{
				IFsdsList list = item as IFsdsList;
				lock (_lockObject)
				{
					isMediaSelected = IsListSelected(list.Id);
				}
			}
			else if (item is IFsdsFileItem)
			{
				lock (_lockObject)
				{
					isMediaSelected = IsFileItemSelected(item.Id);
				}
			}
			else
			{
				return false;
			}
			return isMediaSelected;
		}

		/// <summary>
		/// Returns a strongly typed list of all selected mediaitems, will include media items that are selcted via their parent folders or playlists.
		/// </summary>
		/// <typeparam name="T">Type of media item to return</typeparam>
		/// <returns>collection of media items</returns>
		public override IEnumerable<T> GetSelectedMediaItems<T>()
		{
			Validate.NotDisposed(this);
			return GetSelectedMediaItems<T>(true);
		}

		/// <summary>
		/// Returns a strongly typed list of media items that are not selected but are selected via a special list or library folder.
		/// </summary>
		/// <typeparam name="T">Type of items to return</typeparam>
		/// <returns>Collection of media items</returns>
		public override IEnumerable<T> GetDeSelectedMediaItems<T>()
		{
			Validate.NotDisposed(this);
			Type desiredType = typeof(T);
			// Ids whose item is no longer in the library, or whose type does not match T, are
			// skipped here, although GetUnSelectedMediaIds still yields them.
			foreach (IntegerMediaId mediaId in GetUnSelectedMediaIds())
			{
				IMediaItem item = _dataSource.Library[mediaId];
				if (item != null
					&& desiredType.IsAssignableFrom(item.GetType()))
				{
					yield return (T)item;
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns a collection of mediaIds that are unselected or are selected via their library folder or list that are riginating from the destination.
		/// </summary>
		/// <returns>A collection of media ids</returns>
		public override IEnumerable<IMediaRef> GetUnSelectedMediaIds()
		{
			Validate.NotDisposed(this);

			Dictionary<IntegerFsdsListId, bool> listSelectionCopy;
			Dictionary<IMediaRef, int> itemSelectionCopy;
			lock (_lockObject)
			{
				// Snapshots are taken because the iterator is lazy. Holding the lock across yield
				// would keep it for as long as the caller keeps enumerating.
				listSelectionCopy = new Dictionary<IntegerFsdsListId, bool>(_listSelection);
				itemSelectionCopy = new Dictionary<IMediaRef, int>(_fileItemSelection);
			}

			foreach (IntegerFsdsListId listId in listSelectionCopy.Keys)
			{
				if (!listSelectionCopy[listId])
				{
					// Return them even if the source does not have them..
					yield return listId;
				}
			}
			// Each key is cast to IntegerMediaId, so every key in the file map must be of that
			// type or the loop throws.
			foreach (IntegerMediaId itemId in itemSelectionCopy.Keys)
			{
				if (itemSelectionCopy[itemId] == 0)
				{
					// Return them even if the source does not have them.
					yield return itemId;
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns a strongly typed list of all selected mediaitems in a given list, will include media items that are selcted via their parent folders or playlists.
		/// </summary>
		/// <typeparam name="T">Type of media item to return</typeparam>
		/// <param name="parentId">Parent identifier to search specifiecd to check.</param>
		/// <returns>Collection of media items.</returns>
		public override IEnumerable<TReturn> GetSelectedMediaItems<TReturn>(IMediaRef parentId)
		{
			IntegerFsdsListId listId = parentId as IntegerFsdsListId;
			if (listId != null)
			{
				foreach (IFsdsFileItem selectedItem in GetSelectedMediaItems<IFsdsFileItem>())
				{
					if (object.Equals(selectedItem.Owner.Id, parentId))
					{
						IFsdsFileItem item = (IFsdsFileItem)_dataSource.Library[selectedItem.Id];
						TReturn returnItem = item as TReturn;
						if (returnItem != null)
						{
							yield return returnItem;
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns a strongly typed list of all selected mediaitems, will include media items that are selcted via their parent folders or playlists.
		/// </summary>
		/// <typeparam name="T">Type of media item to return</typeparam>
		/// <returns>collection of media items</returns>
		public override IEnumerable<TReturn> GetSelectedMediaItems<TReturn>(bool includeSpecialLists)
		{
			Validate.NotDisposed(this);

			Type desiredType = typeof(TReturn);
			// The check works in both directions, so asking for IMediaItem or object returns
			// lists, files and folders alike.
			if (desiredType.IsAssignableFrom(typeof(IFsdsList))
				|| typeof(IFsdsList).IsAssignableFrom(desiredType))
			{
				Dictionary<IntegerFsdsListId, bool> localCopy;
				lock (_lockObject)
				{
					localCopy = new Dictionary<IntegerFsdsListId, bool>(_listSelection);
				}
				foreach (IntegerFsdsListId mediaId in localCopy.Keys)
				{
					if (localCopy[mediaId])
					{
						// The cast assumes every selected id still resolves in the library. A null
						// resolves to null and is then skipped by the as test.
						IFsdsList list = (IFsdsList)_dataSource.Library[mediaId];
						TReturn returnItem = list as TReturn;
						if (returnItem != null)
						{
							yield return returnItem;
						}
					}
				}
			}
			if (desiredType.IsAssignableFrom(typeof(IFsdsFileItem))
				|| typeof(IFsdsFileItem).IsAssignableFrom(desiredType))
			{
				Dictionary<IMediaRef, int> localCopy;
				lock (_lockObject)
				{
					localCopy = new Dictionary<IMediaRef, int>(_fileItemSelection);
				}
				foreach (IMediaRef mediaId in localCopy.Keys)
				{
					if (localCopy[mediaId] > 0)
					{
						IFsdsFileItem item = (IFsdsFileItem)_dataSource.Library[mediaId];
						TReturn returnItem = item as TReturn;
						if (returnItem != null)
						{
							yield return returnItem;
						}
					}
				}
			}
			if (desiredType.IsAssignableFrom(typeof(ILibraryFolder))
				|| typeof(ILibraryFolder).IsAssignableFrom(desiredType))
			{
				Dictionary<IMediaRef, int> localCopy;
				lock (_lockObject)
				{
					localCopy = new Dictionary<IMediaRef, int>(_libraryFolderSelection);
				}
				// Keys are cast to IntegerLibraryFolderId during enumeration, so the folder map
				// must hold only that id type.
				foreach (IntegerLibraryFolderId mediaId in localCopy.Keys)
				{
					if (localCopy[mediaId] > 0)
					{
						ILibraryFolder item = (ILibraryFolder)_dataSource.Library[mediaId];
						TReturn returnItem = item as TReturn;
						if (returnItem != null)
						{
							yield return returnItem;
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns the list of items orphaned when syncing with the media sync destination
		/// with the two supported types, IFsdsFileItem and ILibraryFolder.
		/// </summary>
		/// <typeparam name="T">Type of item to get</typeparam>
		/// <returns></returns>
		public override IDictionary<IMediaRef, OrphanedFsdsItemData> GetOrphanedMedia<T>()
		{
			Validate.NotDisposed(this);
			Type desiredType = typeof(T);
			// The id type is matched, not the item type, so T is expected to be
			// IntegerFsdsFileItemId or IntegerLibraryFolderId. Any other type returns null. The
			// live dictionary is returned, not a copy.
			if (desiredType.IsAssignableFrom(typeof(IntegerFsdsFileItemId))
				|| typeof(IntegerFsdsFileItemId).IsAssignableFrom(desiredType))
			{
				return _orphanedItems;
			}
			if (desiredType.IsAssignableFrom(typeof(IntegerLibraryFolderId))
				|| typeof(IntegerLibraryFolderId).IsAssignableFrom(desiredType))
			{
				return _orphanedLibraryFolders;
			}
			return null;
		}

		/// <summary>
		/// Selects multiple items together on a blocking thread controlled by the caller.
		/// </summary>
		/// <param name="items">Collection of items to select.</param>
		public override void SelectItems(IEnumerable<IMediaItem> items)
		{
			SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
			selectionArgs.ChangeThrottled = false;
			// All changes are gathered into one event with no throttling, and the event is raised
			// once even if nothing changed.
			foreach (IMediaItem item in items)
			{
				selectionArgs.Append(SelectMediaItem(item, false, false));
			}
			RaiseSelectionChanged(selectionArgs);
		}

		/// <summary>
		/// Selects a given item in the selection, raises the selection changed event if raiseSelectionChanged is true.
		/// </summary>
		/// <param name="item">Item to select</param>
		/// <param name="raiseSelectionChanged">true to raise the selection changed event</param>
		/// <param name="selectionThrottled">true if the interval between updates has to be used with them, false for instantaneous update</param>
		protected override void SelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled)
		{
			SelectMediaItem(item, raiseSelectionChanged, selectionThrottled);
		}

		/// <summary>
		/// Selects a given item in the selection and notifies all listeners of the change based on the selectionThrottled flag and passed in item.
		/// </summary>
		/// <param name="item">Item to select</param>
		/// <param name="selectionThrottled">true to do throttling for interval between updates, false otherwise</param>
		public override void SelectItem(IMediaItem item, bool selectionThrottled)
		{
			Validate.NotDisposed(this);
			Validate.ParamNotNull(item, "item");
			SelectMediaItem(item, true, selectionThrottled);
		}

		/// <summary>
		/// Selects a singel mediaitem and either raises or does not raise the selection changed event depending on flag.
		/// </summary>
		/// <param name="item">Item to select</param>
		/// <param name="raiseSelectionChanged">true to raise the event</param>
		/// <returns>event args with information about what was selected if an event was not raised.</returns>
		protected SelectionChangedEventArgs SelectMediaItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled)
		{
			SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
			selectionArgs.ChangeThrottled = selectionThrottled;
			if (item is IFsdsList)
			{
				SelectList(selectionArgs, item);
			}
			else if (item is IFsdsFileItem)
			{
				SelectFileItem(item, selectionArgs);
			}
			else
			{
				// Only lists and file items can be selected. Folders are selected only through the
				// counts of their files.
				throw new InvalidOperationException("Item is not an IFsdsFileItem or IFsdsList");
			}

			if (raiseSelectionChanged)
			{
				RaiseSelectionChanged(selectionArgs);
			}
			return selectionArgs;
		}

		/// <summary>
		/// Selects a fsds file item.
		/// </summary>
		/// <param name="item">Item to select.</param>
		/// <param name="selectionArgs">Selection args for updatest that should be performed.</param>
		protected void SelectFileItem(IMediaItem item, SelectionChangedEventArgs selectionArgs)
		{
			IFsdsFileItem fileItem = item as IFsdsFileItem;
			if (fileItem != null
				&& !IsFileItemSelected(fileItem.Id)
				&& CanSelectItem(fileItem))
			{
				lock (_lockObject)
				{
					// An existing entry here can only be 0, a destination item that is unselected,
					// because selected files are filtered out above. The count is therefore set to
					// 1 and never added to.
					if (_fileItemSelection.ContainsKey(fileItem.Id))
					{
						_fileItemSelection[fileItem.Id] = 1;
					}
					else
					{
						_fileItemSelection.Add(fileItem.Id, 1);
					}
				}
				// Every file that becomes selected adds one to its parent folder chain, balanced
				// by DecrementLibraryFolderCount when it is deselected.
				IncrementLibraryFolderCount(fileItem.ParentLibraryFolder, selectionArgs);
				if (selectionArgs != null)
				{
					selectionArgs.ItemSelected(fileItem);
				}
			}
		}

		/// <summary>
		/// Select the given list.
		/// </summary>
		/// <param name="selectionArgs">SelectionArgs with item selected messages.</param>
		/// <param name="item">Item to select.</param>
		private void SelectList(SelectionChangedEventArgs selectionArgs, IMediaItem item)
		{
			IFsdsList selectedList = item as IFsdsList;
			if (selectedList != null
				&& !IsListSelected(selectedList.Id)
				&& CanSelectItem(selectedList))
			{
				lock (_lockObject)
				{
					// The list's files are selected before the list is marked, all under one lock,
					// so a reader never sees the list selected while its files are not yet.
					foreach (IFsdsFileItem fileItem in selectedList.Items)
					{
						if (!IsFileItemSelected(fileItem.Id)
							&& CanSelectItem(fileItem))
						{
							SelectFileItem(fileItem, selectionArgs);
						}
					}
					// A list with no entry or a false entry becomes true. Either case reports
					// ItemSelected exactly once.
					if (!_listSelection.ContainsKey(selectedList.Id))
					{
						_listSelection.Add(selectedList.Id, true);
						selectionArgs.ItemSelected(selectedList);
					}
					else if (!_listSelection[selectedList.Id])
					{
						_listSelection[selectedList.Id] = true;
						selectionArgs.ItemSelected(selectedList);
					}
				}
			}
		}

		/// <summary>
		/// Deselects multiple items together on a blocking thread controlled by the caller.
		/// </summary>
		/// <param name="items">Collection of items to select.</param>
		public override void DeselectItems(IEnumerable<IMediaItem> items)
		{
			SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
			selectionArgs.ChangeThrottled = false;
			foreach (IMediaItem item in items)
			{
				selectionArgs.Append(DeSelectMediaItem(item, false, false));
			}
			RaiseSelectionChanged(selectionArgs);
		}

		/// <summary>
		/// Deselects a given item from the selection and notifies all listeners of the change.
		/// </summary>
		/// <param name="item">Item to de-select</param>
		/// <param name="selectionThrottled">true if the interval between updates has to be used with them, false for instantaneous update</param>
		public override void DeSelectItem(IMediaItem item, bool selectionThrottled)
		{
			DeSelectMediaItem(item, true, selectionThrottled);
		}

		/// <summary>
		/// Deselects media item and either publishes an event or returns what has to be changed with a selection event.
		/// </summary>
		/// <param name="item">Item to deselect</param>
		/// <param name="raiseSelectionChange">true to raise the selection changed event</param>
		/// <returns>selection events change information</returns>
		protected SelectionChangedEventArgs DeSelectMediaItem(IMediaItem item, bool raiseSelectionChange, bool selectionThottled)
		{
			Validate.NotDisposed(this);
			Validate.ParamNotNull(item, "item");
			SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
			selectionArgs.ChangeThrottled = selectionThottled;
			if (item is IFsdsList)
			{
				DeselectList(item, selectionArgs);
			}
			else if (item is IFsdsFileItem)
			{
				DeselectFileItem(item, selectionArgs);
			}
			else
			{
				throw new InvalidOperationException("Item is not an IFsdsFileItem or IFsdsList");
			}

			if (raiseSelectionChange)
			{
				RaiseSelectionChanged(selectionArgs);
			}
			return selectionArgs;
		}

		/// <summary>
		/// Deselects the given list item.
		/// </summary>
		/// <param name="selectedList">item to deselect.</param>
		/// <param name="selectionArgs">Selection changed args that needs updating.</param>
		private void DeselectList(IMediaItem item, SelectionChangedEventArgs selectionArgs)
		{
			IFsdsList selectedList = (IFsdsList)item;
			if (IsListSelected(selectedList.Id))
			{
				if (IsItemOnDestination(selectedList))
				{
					lock (_lockObject)
					{
						// A list on the destination keeps a false entry so it is reported as
						// unselected. A list not on the destination is simply forgotten.
						_listSelection[selectedList.Id] = false;
					}
				}
				else
				{
					lock (_lockObject)
					{
						_listSelection.Remove(selectedList.Id);
					}
				}
				selectionArgs.ItemDeselected(selectedList);
			}
			// The files are deselected even when the list itself was not selected, so files picked
			// individually but belonging to this list are cleared too.
			foreach (IFsdsFileItem fileItem in selectedList.Items)
			{
				if (IsFileItemSelected(fileItem.Id))
				{
					DeselectFileItem(fileItem, selectionArgs);
				}
			}
			// A list missing from the library has its orphan records dropped once it is
			// deselected.
			if (selectedList.IsMissing)
			{
				RemoveOrphans(selectedList.Id);
			}
		}

		/// <summary>
		/// Deselects a single file item.
		/// </summary>
		/// <param name="fileItem">File item to deselect.</param>
		/// <param name="selectionArgs">Change event args to append any selection changes made.</param>
		protected void DeselectFileItem(IMediaItem item, SelectionChangedEventArgs selectionArgs)
		{
			IFsdsFileItem fileItem = item as IFsdsFileItem;
			if (fileItem != null
				&& IsFileItemSelected(fileItem.Id))
			{
				lock (_lockObject)
				{
					// The selection is checked again inside the lock because the earlier check ran
					// before the lock was taken.
					if (_fileItemSelection.ContainsKey(item.Id)
						&& IsFileItemSelected(item.Id))
					{
						// Items on the destination drop to 0 and stay in the map, so they are
						// reported as unselected. Other items are removed outright.
						if (IsItemOnDestination(item))
						{
							_fileItemSelection[item.Id] = 0;
						}
						else
						{
							_fileItemSelection.Remove(item.Id);
						}
						if (selectionArgs != null)
						{
							selectionArgs.ItemDeselected(item);
						}
						// Runs only when the file really went from selected to unselected, so each
						// folder is decremented once per file that was counted.
						DecrementLibraryFolderCount(fileItem.ParentLibraryFolder, selectionArgs);
					}
				}
			}
		}

		/// <summary>
		/// Updates the selection after library structure changes.
		/// </summary>
		/// <param name="sender">DataSource raising an event</param>
		/// <param name="args">Structural chagne details</param>
		protected override void OnLibraryStructureChanged(object sender, EventArgs args)
		{
			LibraryStructureChangeEventArgs change = args as LibraryStructureChangeEventArgs;
			if (change != null)
			{
				IList<ListStructureChange> changes = change.DetectedChanges;
				SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
				IFsdsList updatedList = (IFsdsList)change.UpdatedProvider;
				IFsdsList oldList = (IFsdsList)change.OldProvider;

				foreach (ListStructureChange listChanges in changes)
				{
					switch (listChanges.ChangeType)
					{
						case ListChangeType.ListChange:
							// A change to the list structure cannot be patched in place, so
							// listeners are asked to initialize the selector again.
							selectionArgs.IsSelectorReinitializationRequired = true;
							break;
						case ListChangeType.ListUpdate:
							HandleChangesToExistingList(updatedList, oldList, listChanges, selectionArgs);
							break;
						case ListChangeType.ListRemove:
							// The list is deselected before its removal is reported, so listeners
							// see the deselect and the removal in the same event.
							HandleDeselectedList(oldList, listChanges, selectionArgs);
							selectionArgs.ItemRemoved(oldList);
							break;
						case ListChangeType.ListAdd:
							selectionArgs.ItemAdded(updatedList);
							HandleAddedList(updatedList);
							break;
					}
				}
				RaiseSelectionChanged(selectionArgs);
			}
		}

		/// <summary>
		/// Handles a deselected list that was selected. Essentially performs a deselect on all media
		/// items that are included in the list.
		/// </summary>
		/// <param name="oldList">list that was deselected.</param>
		/// <param name="change">change to manage.</param>
		/// <param name="selectionArgs">Selection arguments for the event.</param>
		private void HandleDeselectedList(IFsdsList oldList, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
		{
			IntegerFsdsListId listId = (IntegerFsdsListId)change.ListId;
			if (IsListSelected(listId))
			{
				lock (_lockObject)
				{
					// A removed list keeps a false entry rather than being deleted from the map.
					_listSelection[listId] = false;
				}
				selectionArgs.ItemDeselected(oldList);
				foreach (IFsdsFileItem item in oldList.Items)
				{
					// Pass in the existing selectionArgs so we don't lose the selection changes.
					DeselectFileItem(item, selectionArgs);
				}
			}
		}

		/// <summary>
		/// Handles a list that has been updated in the library. May or may not be selected itself because if it
		/// is an item list oir none of the list-items are selected, a selection of the list need not trigger
		/// any selections of the mediaitems it contains.
		/// </summary>
		/// <param name="updatedList">Updated list</param>
		/// <param name="oldList">Old list</param>
		/// <param name="change">Changes to file items in the old list</param>
		/// <param name="selectionArgs">selection args to publish.</param>
		private void HandleChangesToExistingList(IFsdsList updatedList, IFsdsList oldList, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
		{
			selectionArgs.ItemUpdated(updatedList);

			lock (_lockObject)
			{
				// Deal with changes to child media items
				foreach (IntegerFsdsFileItemId mediaId in change.MediaItemsRefCountDiff.Keys)
				{
					int mediaDiff = change.MediaItemsRefCountDiff[mediaId];
					// A positive diff means references to the file were added. It is selected only
					// if the list is selected, so adding a file to an unselected list selects
					// nothing.
					if (mediaDiff > 0
						&& IsListSelected(updatedList.Id))
					{
						SelectFileItem(updatedList[mediaId], selectionArgs);
					}
					// A negative diff deselects the file even if it is still selected through
					// another list or individually.
					if (mediaDiff < 0)
					{
						// oldList is used because the file may no longer be in the updated list.
						DeselectFileItem(oldList[mediaId], selectionArgs);
						selectionArgs.ItemRemoved(oldList[mediaId]);
					}
				}
			}
		}

		protected abstract void HandleAddedList( IFsdsList list );
		protected abstract bool RemoveOrphans( IntegerFsdsListId orphanedListId );

		private bool IsFileItemSelected(IMediaRef id)
		{
			int selectedListOnDestination;
			bool isMediaSelected;
			lock (_lockObject)
			{
				// A file counts as selected only with a positive count. An entry of 0 means the
				// file is on the destination but unselected, so a key alone is not enough.
				isMediaSelected = _fileItemSelection.TryGetValue(id, out selectedListOnDestination) && selectedListOnDestination > 0;
			}
			return isMediaSelected;
		}

		protected bool IsListSelected(IntegerFsdsListId listId)
		{
			bool selectedListOnDestination;
			bool isMediaSelected;
			lock (_lockObject)
			{
				// A false entry means the list is known from the destination but not selected, so
				// presence of the key is not enough.
				isMediaSelected = _listSelection.TryGetValue(listId, out selectedListOnDestination) && selectedListOnDestination;
			}
			return isMediaSelected;
		}

		private bool IsItemOnDestination(IMediaItem item)
		{
			// Anything that cannot be deselected is treated as being on the destination. Such
			// items keep a 0 or false entry instead of being removed, so GetUnSelectedMediaIds can
			// still report them.
			return !CanDeSelectItem(item);
		}

		/// <summary>
		/// Decrements the selection count of the passed in library folder and its parents.
		/// </summary>
		/// <param name="folder">Folder to decrement</param>
		private void DecrementLibraryFolderCount(ILibraryFolder folder, SelectionChangedEventArgs args)
		{
			lock (_lockObject)
			{
				// A folder with no entry is left alone, and then its parents are not visited
				// either, so counts only drop along a chain that was incremented.
				if (_libraryFolderSelection.ContainsKey(folder.Id))
				{
					_libraryFolderSelection[folder.Id] = _libraryFolderSelection[folder.Id] - 1;
					// Reports the folder as deselected once its count falls below 1. The entry
					// stays in the dictionary at 0 or lower rather than being removed.
					if (_libraryFolderSelection[folder.Id] < 1
						&& args != null)
					{
						args.ItemDeselected(folder);
					}
					if (!folder.IsRootListFolder)
					{
						DecrementLibraryFolderCount(folder.ParentLibraryFolder, args);
					}
				}
			}
		}

		/// <summary>
		/// Increments the passed in folder and its parents.
		/// </summary>
		/// <param name="folder">Folder to add to the selection</param>
		protected void IncrementLibraryFolderCount(ILibraryFolder folder, SelectionChangedEventArgs args)
		{
			lock (_lockObject)
			{
				if (!_libraryFolderSelection.ContainsKey(folder.Id))
				{
					_libraryFolderSelection[folder.Id] = 0;
				}
				// Only the 0 to 1 transition raises ItemSelected; further increments just add to
				// the count. Args must be non-null here, unlike the decrement path.
				if (_libraryFolderSelection[folder.Id] == 0)
				{
					args.ItemSelected(folder);
				}
				_libraryFolderSelection[folder.Id] = _libraryFolderSelection[folder.Id] + 1;
				// Recursion walks up the parent chain until a root list folder, so selecting one
				// file in a folder three levels deep adds 1 to each of the three folders and the
				// root.
				if (!folder.IsRootListFolder)
				{
					IncrementLibraryFolderCount(folder.ParentLibraryFolder, args);
				}
			}
		}

		#endregion // Public Methods
	}
}
