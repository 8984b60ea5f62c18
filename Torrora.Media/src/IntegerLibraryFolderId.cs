using Torrora.Media.Common;
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
	/// <summary>
	/// Represents a unique id for an <see cref="ILibraryFolder"/> that uses a
	/// <see cref="IntegerMediaId"/> as it's internal representation.
	/// </summary>
	public class IntegerLibraryFolderId : IntegerMediaId, IMediaProviderRef
	{
		public IntegerLibraryFolderId(long id)
			: base(id)
		{ }

		/// <summary>
		/// An explicit cast from long to a <see cref="IntegerLibraryFolderId"/>.
		/// </summary>
		public static explicit operator IntegerLibraryFolderId(long id)
		{
			return new IntegerLibraryFolderId(id);
		}

		/// <summary>
		/// Gets an id for a library folder from its folder path.
		/// </summary>
		/// <param name="folderPath">The folder path that this library folder represents.</param>
		/// <param name="listId">The id of the containing list.  This is required to make the id
		/// unique.</param>
		/// <summary>The id of a folder that is its own list (the device camera folder of the media sync engine).</summary>
		public static IntegerLibraryFolderId GetLibraryFolderIdFromFolder(IFolderPath folderPath)
		{
			return new IntegerLibraryFolderId(folderPath.OriginalPath.ToLowerInvariant().GetHashCode());
		}

		public static IntegerLibraryFolderId GetLibraryFolderIdFromFolder(IFolderPath folderPath, IntegerFsdsListId listId)
		{
            // The int hash is added to the list id, so the sum can collide between different path
            // and list pairs.
            long itemId = folderPath.OriginalPath.ToLowerInvariant().GetHashCode() + listId.AsInt64;

			return new IntegerLibraryFolderId(itemId);
		}
	}
}
