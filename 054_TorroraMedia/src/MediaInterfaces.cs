using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.FileSystem;

namespace Torrora.Media
{
	/// <summary>
	/// Ids can be compared, and each one exposes a 64-bit value.
	/// </summary>
	public interface IMediaRef : IComparable
	{
		long AsInt64 { get; }
	}

	public interface IMediaItem
	{
		IMediaRef Id { get; }
		IFilePath Location { get; }
		string Name { get; }
	}

	public interface IMediaItemProvider : IMediaItem
	{
		IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem;
		IEnumerable<IMediaItem> GetLeafMediaItems();
		IMediaItem this[IMediaRef mediaItemId] { get; }
		bool IsAllItemsProvider { get; }
	}

	public interface IMediaItemList<T> : IMediaItemProvider where T : IMediaItem
	{
		int Count { get; }
		IEnumerable<T> Items { get; }
		bool IsSupported { get; set; }
		string FilterText { get; }
		IEnumerable<string> FileTypes { get; }
		bool IsAllMediaList { get; set; }
		new T this[IMediaRef mediaItemId] { get; }
	}

	public interface IMediaLibrary : IMediaItemProvider, IDisposable
	{
		long SizeInBytes { get; }
		bool HasContent();
		bool IsCached { get; }
	}

	/// <summary>
	/// A folder-based library that can resolve both file-item ids and list ids. Its Id hides
	/// IMediaItem.Id with a stronger type.
	/// </summary>
	public interface IFsdsLibrary : IMediaLibrary, IIdResolver<IMediaRef, IFsdsFileItem>, IIdResolver<IntegerFsdsListId, IFsdsList>
	{
		IntegerLibraryId Id { get; }
		IEnumerable<IFsdsList> Lists { get; }
		IEnumerable<IFsdsFileItem> FileItems { get; }
		IFolderLibrarySession FolderLibrarySession { get; }

		void AddFileItemToLibraryAndList(IFilePath itemFilePath, IFsdsList list, bool isFileItem, bool isFromFileCreation);
		void RemoveFileItemFromLibraryAndList(IFilePath itemFilePath, IFsdsList list);
		void AddValidatedList(FsdsAddFolderResult folder);
		FsdsAddFolderResult ValidateFolder(ILibraryFolder libraryFolder);
		bool RemoveList(IFsdsList list);
		bool CategorizeFileItem(IFsdsFileItem fileItem);
		bool UpdateFileItemCategorization(IFsdsFileItem source, IFsdsFileItem destination);
		IEnumerable<string> SupportedExtensions { get; }
		FileInfoStatus GetFileInfoStatus();

		void UpdateList(ILibraryFolder libraryFolder);
	}

	/// <summary>
	/// Holds the last known state of each axis that MediaItemStatusResolver combines.
	/// UnsupportedTransformReason is consulted only when the transform status is Unsupported and
	/// the policy is OverrideDevice.
	/// </summary>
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
	/// TryResolve is the non-throwing form of Resolve.
	/// </summary>
	public interface IIdResolver<TId, TItem> where TId : IMediaRef where TItem : IMediaItem
	{
		TItem Resolve(TId id);

		bool TryResolve(TId id, out TItem item);
	}

	public interface IFsdsList : IMediaItemList<IFsdsFileItem>, IFolderOwner
	{
		IMediaItemProvider Owner { get; }
		IFsdsList GetClone();
		IntegerFsdsListId Id { get; }
		IList<IMediaRef> FileItemIds { get; }
		int FileItemCount { get; }

		/// <summary>
		/// guaranteedUnique lets the caller declare that the id is not already in the list.
		/// </summary>
		void AddFileItem(IMediaRef itemId, bool guaranteedUnique = false);
		void RemoveFileItem(IMediaRef itemId);

		bool IsVirtual { get; }
		bool IsWatchable { get; }
	}

	public interface IFsdsFileItem : IMediaItem, IMediaItemStatus
	{
		string Title { get; }
		IFilePath FilePath { get; }
		ILibraryFolder ParentLibraryFolder { get; }
		Image Thumbnail { get; set; }
		IMediaItemProvider Owner { get; }
	}

	public interface ILibraryFolder : IFolderPath, IMediaItem
	{
		bool IncludeSubfolders { get; }
		bool IsRootListFolder { get; }
		IntegerLibraryFolderId Id { get; }
		ILibraryFolder ParentLibraryFolder { get; }
		IntegerMediaId ParentListId { get; }
		IFolderPath GetTopLevelFolder();
		bool IsShared { get; }
		bool IsVirtual { get; }
	}

	public interface ICancelableTask
	{
		event ThreadStart OnCancel;
	}

	public interface ITransformBroker : IDisposable
	{
		TransformRequired IsTransformRequired(IMediaRef itemId, IFilePath filePath, bool cacheOnly);
		bool UserWantsOptimization();
	}
}
