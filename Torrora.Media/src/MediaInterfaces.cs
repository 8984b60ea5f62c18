/*
 * Declares the contracts of the media model: ids, items with a location and name, providers that
 * enumerate and index items, typed item lists, and libraries that resolve ids and paths.
 * IFsdsLibrary builds on these as a folder-backed library that resolves file items by IMediaRef
 * and lists by IntegerFsdsListId through two IIdResolver interfaces, and exposes a folder session.
 * IFsdsList and ILibraryFolder add the folder tree, and IFsdsFileItem adds the per-item status
 * fields that MediaItemStatusResolver folds into one MediaItemStatus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.FileSystem;
using Torrora.Media.Library;

namespace Torrora.Media
{
	public interface IMediaRef : IComparable
	{
		long AsInt64 { get; }
		// The id as a file name (hexadecimal), as the library files on the device are named.
		string ToFileNameString();
	}

	public interface IMediaItem
	{
		IMediaRef Id { get; }
		ILocation Location { get; }
		string Name { get; }
	}

	public interface IMediaItemProvider : IMediaItem
	{
		/// <summary>
		/// The caller picks the item kind by type argument; the constraint limits it to reference
		/// types that implement IMediaItem.
		/// </summary>
		IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem;
		IEnumerable<IDiscreteMediaItem> GetLeafMediaItems();
		IMediaItem this[IMediaRef mediaItemId] { get; }
	}

	/// <summary>
	/// Covariant in T, so a list of a derived item type can be used where a list of a base item
	/// type is expected; the new indexer hides the inherited one so that lookups return T.
	/// </summary>
	public interface IMediaItemList<out T> : IMediaItemList where T : IMediaItem
	{
		int Count { get; }
		IEnumerable<T> Items { get; }
		bool IsSupported { get; set; }
		string FilterText { get; }
		IEnumerable<string> FileTypes { get; }
		bool ContainsKey(IMediaRef mediaItemId);
		new T this[IMediaRef mediaItemId] { get; }
	}

	public interface IMediaLibrary : IMediaItemProvider, IDisposable
	{
		long GetSizeInBytes();
		bool HasContent();
		bool IsCached { get; }
		/// <summary>
		/// Both lookups follow the Try pattern: the bool tells whether the out item was found.
		/// </summary>
		bool TryResolve(IMediaRef mediaItemId, out IMediaItem item);
		bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem);
		IMediaItem FindMatchingMediaItem(IMediaItem mediaItem);
		IMediaItem GetAllMediaItemList();
	}

	/// <summary>
	/// Resolves two id kinds through two IIdResolver interfaces, file items by IMediaRef and lists
	/// by IntegerFsdsListId, alongside the general IMediaLibrary lookups.
	/// </summary>
	public interface IFsdsLibrary : IMediaLibrary, IIdResolver<IMediaRef, IFsdsFileItem>, IIdResolver<IntegerFsdsListId, IFsdsList>
	{
		/// <summary>
		/// Narrows the inherited Id to IntegerLibraryId, whose hexadecimal ToFileNameString form
		/// names the library.
		/// </summary>
		new IntegerLibraryId Id { get; }
		IEnumerable<IFsdsList> Lists { get; }
		IEnumerable<IFsdsFileItem> FileItems { get; }
		IFolderLibrarySession FolderLibrarySession { get; }

		void AddFileItemToLibraryAndList(IFilePath itemFilePath, IFsdsList list, bool isFileItem, bool isFromFileCreation);
		void RemoveFileItemFromLibraryAndList(IFilePath filePath, IFsdsList list, bool removeFolderItemsEventHandled = false);
		/// <summary>
		/// The signatures let ValidateFolder's result be handed to AddValidatedList, which returns
		/// a result of the same type.
		/// </summary>
		FsdsAddFolderResult AddValidatedList(FsdsAddFolderResult addFolderResult);
		FsdsAddFolderResult ValidateFolder(ILibraryFolder libraryFolder);
		LibraryStructureChangeEventArgs RemoveList(IFsdsList listToRemove);
		bool UpdateFileItemCategorization(IFsdsFileItem source, IFsdsFileItem destination);
		IEnumerable<string> SupportedExtensions { get; }
		void InvalidateSubListCache();
		// Members the media sync engine (Torrora.Media.Sync) uses: the progress of the file-info work, and a folder's settings
		// (sharing) changed.
		Torrora.Media.FileSystem.FileInfoStatus GetFileInfoStatus();
		void UpdateList(ILibraryFolder libraryFolder);
	}

	public interface IMediaItemStatus
	{
		MediaItemStatus LastKnownStatus { get; }
		MediaItemStatusTransformPolicy TransformPolicy { get; }
		MediaItemStatusTransform LastKnownTransformStatus { get; set; }
		MediaItemStatusSource LastKnownSourceStatus { get; set; }
		MediaItemStatusDestination LastKnownDestinationStatus { get; set; }
		MediaItemStatusExistence LastKnownExistenceStatus { get; set; }
		string UnsupportedTransformReason { get; set; }
	}

	/// <summary>
	/// Resolve returns the item for an id, while TryResolve reports success through its bool; the
	/// constraints tie ids to IMediaRef and items to IMediaItem.
	/// </summary>
	public interface IIdResolver<TId, TItem> where TId : IMediaRef where TItem : IMediaItem
	{
		TItem Resolve(TId id);

		bool TryResolve(TId id, out TItem item);
	}

	/// <summary>
	/// Combines a typed item list with a tree node and a folder owner; Id and FolderPath are
	/// redeclared with narrower types.
	/// </summary>
	public interface IFsdsList : IMediaItemList<IVisualMediaItem>, IMediaListTreeNode, IFolderOwner
	{
		IFsdsList GetClone();
		IFsdsList GetClone(IFsdsLibrary owner);
		new IntegerFsdsListId Id { get; }
		new ILibraryFolder FolderPath { get; }
		ILibraryFolder RootFolderPath { get; }
		IList<IMediaRef> FileItemIds { get; }
		int FileItemCount { get; }
		bool IsLoaded { get; set; }
		IEnumerable<IFsdsList> FlattenedChildFsdsLists { get; }

		void AddFileItem(IMediaRef itemId, bool guaranteedUnique = false);
		bool RemoveFileItem(IMediaRef itemId);

		bool IsWatchable { get; }

		bool ContainsChildListForFolder(IFolderPath folderPath);
		bool TryFindMatchingListForFolderPath(IFolderPath folderPath, out IFsdsList matchingList);
		void AddChildListHierarchy(IFolderPath path);
		void AddChildList(IFolderPath folderpath);
		IFsdsList CreateAndAddChildList(IFolderPath folderPath);
	}

	public interface IFsdsFileItem : IVisualMediaItem, IMediaItemStatus
	{
		ILibraryFolder ParentLibraryFolder { get; }
		// The picture's own thumbnail, if it has one (the device thumbnail files take it as is).
		System.Drawing.Image Thumbnail { get; set; }
	}

	/// <summary>
	/// A library folder is at once a folder path and a media item, with its own
	/// IntegerLibraryFolderId.
	/// </summary>
	public interface ILibraryFolder : IFolderPath, IMediaItem
	{
		bool IncludeSubfolders { get; }
		bool IsRootListFolder { get; }
		new IntegerLibraryFolderId Id { get; }
		ILibraryFolder ParentLibraryFolder { get; }
		IntegerMediaId ParentListId { get; }
		IFolderPath GetTopLevelFolder();
		bool IsShared { get; }
		bool IsVirtual { get; }
		bool IsMissing { get; }
	}

	public interface ICancelableTask
	{
		/// <summary>
		/// ThreadStart is a parameterless void delegate, so cancel handlers receive no arguments.
		/// </summary>
		event ThreadStart OnCancel;
	}

	public interface ITransformBroker : IDisposable
	{
		TransformRequired IsTransformRequired(IMediaRef itemId, IFilePath filePath, bool cacheOnly);
		bool UserWantsOptimization();
	}
}
