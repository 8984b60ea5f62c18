using System.Runtime.CompilerServices;

namespace Torrora.Media.Source {

	using System.Linq;

	using Common;
	using Torrora.Common.Filesystem;
	using Torrora.Common.Filesystem.StreamBuilders;
	using Torrora.Media.FileSystem;
	using Torrora.Common.Utilities;
	using Torrora.Common.Utilities.Events;
	using System.Collections.Generic;
	using System;
	using CalneVio.Common.Utils;

	/// <summary>
	/// An abstract representation of a lists.
	/// </summary>
	public abstract class FsdsList : FsdsItemBase, IFsdsList {
#if !SILVERLIGHT

		/// <summary>
		/// Not currently used.
		/// </summary>
		public abstract IFsdsList GetClone();
#endif

		#region Members, Properties, and Constructors

		new internal FsdsLibrary Owner {
			get {
				return (FsdsLibrary) base.Owner;
			}
		}

		/// <summary>
		/// This name given to this list, as seen in the UI.
		/// </summary>
		private readonly string _name;

		/// <summary>For locking</summary>
		private readonly object _fileItemLock = new object();

		private HashSet<IMediaRef> _fileItemIds;

		private bool _isSupported;

		// The map of file extensions to MediaRefs
		private Dictionary<string, HashSet<IMediaRef>> _mapExtensionToFileItemIndex;

		// For locking and for no copy collection retrieval.
		private ReadOnlyList<IFsdsFileItem> _fileItemsRo;

		// The store path.
		private readonly ILibraryFolder _folderPath;

		// Indicates whether or not this  object represents the data of allmedia.
		private readonly bool _isAllItemsProvider;

		// Indicates whether or not the underlying store path of this object exists.
		private bool? _isMissing;

		/// <summary>
		/// Copy constructor: makes a new list from an existing one.
		/// </summary>
		/// <param name="owner">The library where the list lives.</param>
		/// <param name="listToClone">The SOURCE list to copy.</param>
		protected FsdsList(IFsdsLibrary owner, IFsdsList listToClone) : base(owner, listToClone.Id) {
			this._name = listToClone.Name;
			this._folderPath = (LibraryFolder) listToClone.FolderPath;
			this._isAllItemsProvider = listToClone.IsAllItemsProvider;
			this._fileItemIds = new HashSet<IMediaRef>();

			foreach(var next in listToClone.FileItemIds) {
				this._fileItemIds.Add(next);
			}
		}

		/// <summary>
		/// This is a constructor for lists backed by a library folder.
		/// </summary>
		/// <param name="owner">The library where the list lives.</param>
		/// <param name="folderPath">The volume object where the content for this list will live.</param>
		protected FsdsList(IFsdsLibrary owner, ILibraryFolder folderPath) : base(owner, folderPath.ParentListId) {
			this._folderPath = folderPath;
			this._name = this.GetFriendlyName(folderPath) ?? string.Empty;
			this._fileItemIds = new HashSet<IMediaRef>();
		}

		/// <summary>
		/// This is a constructor for lists not associated with a store path.
		/// </summary>
		/// <param name="owner">The library where the list lives.</param>
		/// <param name="id">The ID of this list we are about to construct.</param>
		/// <param name="name">The name given to this list, as seen in the UI.</param>
		protected FsdsList(IFsdsLibrary owner, IntegerFsdsListId id, string name) : base(owner, id) {
			if(string.IsNullOrEmpty(name)) {
				name = id.ToString();
			}

			this._name = name;
			this._fileItemIds = new HashSet<IMediaRef>();
		}

		#endregion

		#region Properties

		#region FsdsList Members

		/// <inheritdoc/>
		public bool IsMissing {
			get {
				var isMissing = !FolderPath.Exists;

				if(_isMissing.HasValue && _isMissing.GetValueOrDefault() && _isMissing.HasValue && !isMissing) {
					if(FileItemCount == 0) {
						Owner.AddFileItemsToLibraryAndList(this, _folderPath.IncludeSubfolders);

						return !_isMissing.Value;
					}
				}

				_isMissing = isMissing;
				return _isMissing.Value;
			}
		}

		/// <inheritdoc/>
		public ILibraryFolder FolderPath {
			get {
				return _folderPath;
			}
		}

		IFolderPath IFolderOwner.FolderPath {
			get {
				return _folderPath;
			}
		}

		/// <inheritdoc/>
		public int Count {
			get {
				return FileItemCount;
			}
		}

		/// <inheritdoc/>
		public int FileItemCount {
			get {
				return _fileItemIds.Count;
			}
		}

		/// <inheritdoc/>
		public IEnumerable<string> FileTypes {
			get {
				return FileTypeMap.Keys;
			}
		}

		/// <inheritdoc/>
		public bool IsAllMediaList {
			get { return false; }
			set { }
		}

		/// <inheritdoc/>
		public IEnumerable<IFsdsFileItem> Items {
			get {
				lock(_fileItemLock) {
					if(_fileItemsRo == null) {
						var tempFileItems = new List<IFsdsFileItem>();

						foreach(var next in _fileItemIds) {
							if(Owner.TryResolve(next, out IFsdsFileItem mediaItem)) {
								if(mediaItem != null) {
									tempFileItems.Add(mediaItem);
								}
							}
						}

						_fileItemsRo = new ReadOnlyList<IFsdsFileItem>(tempFileItems);
					}

					return _fileItemsRo;
				}
			}
		}

		/// <inheritdoc/>
		public override string Name {
			get {
				return _name;
			}
		}

		/// <inheritdoc/>
		public string FilterText {
			get {
				return Name;
			}
		}

		/// <inheritdoc/>
		public IList<IMediaRef> FileItemIds {
			get {
				IList<IMediaRef> copy = new List<IMediaRef>();

				lock(_fileItemLock) {
					foreach(var next in _fileItemIds) {
						copy.Add(next);
					}
				}

				return copy;
			}
		}

		/// <inheritdoc/>
		new public IntegerFsdsListId Id {
			get {
				return (IntegerFsdsListId) base.Id;
			}
		}

		/// <inheritdoc/>
		public bool IsSupported {
			get {
				return _isSupported;
			}

			set {
				_isSupported = value;
			}
		}

		#endregion

		#region IMediaItem VE (from FsdsItemBase)

		/// <inheritdoc/>
		public bool IsVirtual {
			get {
				return _folderPath.IsVirtual;
			}
		}

		/// <inheritdoc/>
		public bool IsWatchable {
			get {
				return !IsMissing && !IsVirtual;
			}
		}

		#endregion

		#region IMediaItemProvider VE

		/// <inheritdoc/>
		IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId] {
			get {
				return this [mediaItemId];
			}
		}

		/// <inheritdoc/>
		public IFsdsFileItem this[IMediaRef mediaItemId] {
			get {
				if(!(mediaItemId is IntegerFsdsFileItemId)) {
					return null;
				}

				if(!_fileItemIds.Contains(mediaItemId)) {
					return null;
				}

				Owner.TryResolve(mediaItemId, out IFsdsFileItem item);

				return item;
			}
		}

		/// <inheritdoc/>
		public bool IsAllItemsProvider {
			get {
				return _isAllItemsProvider;
			}
		}

		#endregion

		#region IMediaItem (FsdsItemBase) VE

		/// <inheritdoc/>
		public override ILocation Location {
			get {
				throw new InvalidOperationException("A List object does not have a Location.");
			}
		}

		#endregion

		#endregion

		/// <inheritdoc/>
		public void AddFileItem(IMediaRef fileItemId, bool guaranteedUnique) {
			if(!guaranteedUnique && _fileItemIds.Contains(fileItemId)) {
				return;
			}

			lock(_fileItemLock) {
				_fileItemIds.Add(fileItemId);
				_fileItemsRo = null;
				_mapExtensionToFileItemIndex = null;
				this.Raise(NodeItemsChanged);
			}
		}

		/// <inheritdoc/>
		public bool RemoveFileItem(IMediaRef fileItemId) {
			if(_fileItemIds.Contains(fileItemId)) {
				lock(_fileItemLock) {
					_fileItemIds.Remove(fileItemId);
					_fileItemsRo = null;
					_mapExtensionToFileItemIndex = null;
					this.Raise(NodeItemsChanged);
				}
				return true;
			}
			return false;
		}

		#region IMediaItemProvider Methods

		/// <inheritdoc/>
		public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem {
			if(typeof(T).IsAssignableFrom(typeof(IFsdsFileItem))) {
				foreach(var item in Items) {
					var castedItem = item as T;
					yield return castedItem;
				}
			}
		}

		/// <inheritdoc/>
		public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems() {
			foreach(var fileItem in Items) {
				yield return fileItem;
			}
		}

		#endregion

		#region Folder tree (IFsdsList)

		// A list of this library is flat: one library folder whose subfolders it reads itself, so it
		// is its own root and has no parent or child lists.

		public ILibraryFolder RootFolderPath {
			get {
				return _folderPath;
			}
		}

		public bool IsLoaded { get; set; }

		public event EventHandler NodeItemsChanged;

		public IMediaListTreeNode ParentList {
			get {
				return null;
			}
		}

		public IEnumerable<IMediaListTreeNode> ChildLists {
			get {
				return Enumerable.Empty<IMediaListTreeNode>();
			}
		}

		public IEnumerable<IMediaListTreeNode> FlattenedChildLists {
			get {
				return Enumerable.Empty<IMediaListTreeNode>();
			}
		}

		public IEnumerable<IFsdsList> FlattenedChildFsdsLists {
			get {
				return Enumerable.Empty<IFsdsList>();
			}
		}

		public bool ContainsKey(IMediaRef mediaItemId) {
			return _fileItemIds.Contains(mediaItemId);
		}

		public bool ContainsChildListForFolder(IFolderPath folderPath) {
			return false;
		}

		public bool TryFindMatchingListForFolderPath(IFolderPath folderPath, out IFsdsList matchingList) {
			matchingList = _folderPath.Equals(folderPath) ? this : null;
			return matchingList != null;
		}

		public IFsdsList GetClone(IFsdsLibrary owner) {
			throw new NotSupportedException("A list of this library is cloned with its own library (GetClone()).");
		}

		public void AddChildList(IMediaListTreeNode child) {
			throw new NotSupportedException("A list of this library has no child lists.");
		}

		public void RemoveChildList(IMediaListTreeNode child) {
			throw new NotSupportedException("A list of this library has no child lists.");
		}

		public void AddChildList(IFolderPath folderpath) {
			throw new NotSupportedException("A list of this library has no child lists.");
		}

		public void AddChildListHierarchy(IFolderPath path) {
			throw new NotSupportedException("A list of this library has no child lists.");
		}

		public IFsdsList CreateAndAddChildList(IFolderPath folderPath) {
			throw new NotSupportedException("A list of this library has no child lists.");
		}

		IEnumerable<IVisualMediaItem> IMediaItemList<IVisualMediaItem>.Items {
			get {
				return Items;
			}
		}

		IVisualMediaItem IMediaItemList<IVisualMediaItem>.this[IMediaRef mediaItemId] {
			get {
				return this[mediaItemId];
			}
		}

		#endregion

		#region Structural methods

		private Dictionary<string, HashSet<IMediaRef>> FileTypeMap {
			get {
				if(this._mapExtensionToFileItemIndex == null) {
					this._mapExtensionToFileItemIndex = BuildFileTypeMap();
				}

				return this._mapExtensionToFileItemIndex;
			}
		}

		private Dictionary<string, HashSet<IMediaRef>> BuildFileTypeMap() {
			var result = new Dictionary<string, HashSet<IMediaRef>>();

			foreach(var fileItem in Items) {
				AddToFileTypes(fileItem, result);
			}

			return result;
		}

		// Part of BuildFileTypeMap
		private void AddToFileTypes(IFsdsFileItem fileItem, IDictionary<string, HashSet<IMediaRef>> map) {
			// See if it exists in the map, if not add it.
			var fileItemExtension = fileItem.Location.FileExtension;

			if(!map.TryGetValue(fileItemExtension, out HashSet<IMediaRef> list)) {
				list = new HashSet<IMediaRef>();
				map[fileItemExtension] = list;
			}

			list.Add(fileItem.Id);
		}

		#endregion

		#region Name associated methods

		private string GetFriendlyName(IFolderPath path) {
			#region Special Folder consideration
			//See if the path is special, and if we have a system-based localized value for it.
			string result;

			//Consider SpecialFolders.MyPictures and SpecialFolders.MyVideos.

			try {
				// This doesn't work on XP.  This try/catch will prevent this from being raised
				result = "";

				if(path.Equals(SpecialFolders.MyPictures)) {
					result = SpecialFolders.MyPicturesLocalizedFileName;
				}

				if(path.Equals(SpecialFolders.MyVideos)) {
					result = SpecialFolders.MyVideosLocalizedFileName;
				}

				if(!string.IsNullOrEmpty(result)) {
					return result;
				}
			} catch {
			}
			#endregion

			#region Root folder consideration
			var unavailableFolder = LocalizedResources.Instance.Strings.UnavailableFolder;

			if(path.IsRoot && path.PathType != PathType.Network) {
				try {
					var driveInfo = path.Volume.GetDriveInfo(DriveRefreshPolicy.Force);

					if(driveInfo != null) {
						return driveInfo.VolumeLabel;
					}
				} catch(System.IO.DriveNotFoundException) {
				}

				return unavailableFolder;
			}
			#endregion

			return path.FolderName;
		}

		#endregion
	}
}
