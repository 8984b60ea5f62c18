using Torrora.Media.Common;
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
	/// <summary>
	/// Represents a unique id for an import folder that uses a
	/// <see cref="IntegerMediaId"/> as it's internal representation.
	/// </summary>
	public class IntegerImportFolderId : IntegerMediaId, IMediaProviderRef
	{
		public IntegerImportFolderId(long id)
			: base(id)
		{ }

		/// <summary>
		/// An explicit cast from long to a <see cref="IntegerImportFolderId"/>.
		/// </summary>
		public static explicit operator IntegerImportFolderId(long id)
		{
			return new IntegerImportFolderId(id);
		}

        /// <summary>
        /// Gets an id for a import folder from its folder path.
        /// </summary>
        /// <param name="folderPath">The folder path that this import folder represents.</param>
        public static IntegerImportFolderId GetImportFolderIdFromFolder(IFolderPath folderPath)
        {
            // The list id is 0, so the id is just the path's hash, the same as a library folder in
            // list 0.
            var longId = IntegerLibraryFolderId.GetLibraryFolderIdFromFolder(folderPath, new IntegerFsdsListId(0)).AsInt64;
			return new IntegerImportFolderId(longId);
		}
	}
}
