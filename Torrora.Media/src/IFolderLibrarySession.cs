/*
 * Declares a disposable editing session over one library's folders for one media source, where
 * folders are added or removed by media id and Commit is a separate step.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media
{
	public interface IFolderLibrarySession : IDisposable
	{
		MediaSource MediaSource { get; }
		IntegerLibraryId LibraryId { get; }
		ICollection<ILibraryFolder> GetSessionFolders();
		bool Add(IntegerMediaId mediaId, IFolderPath folderPath, bool includeSubfolders, bool isShared);
		bool Remove(IntegerMediaId mediaId);
		void Commit();
	}
}
