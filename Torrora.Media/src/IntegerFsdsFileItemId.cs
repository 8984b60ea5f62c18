using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Torrora.Media.Common;
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
	/// <summary>
	/// Represents a unique id for an <see cref="IFsdsFileItem"/> that uses a
	/// <see cref="IntegerMediaId"/> as it's internal representation.
	/// </summary>
	public class IntegerFsdsFileItemId : IntegerMediaId, IMediaItemRef
	{
		public IntegerFsdsFileItemId(long id)
			: base(id)
		{ }

		/// <summary>
		/// An explicit cast from long to a <see cref="IntegerFsdsFileItemId"/>.
		/// </summary>
		public static explicit operator IntegerFsdsFileItemId(long id)
		{
			return new IntegerFsdsFileItemId(id);
		}

		/// <summary>
		/// Gets an id for a <see cref="IFsdsFileItem"/> from it's filename and 
		/// a <see cref="IntegerFsdsListId"/> that the <see cref="IFsdsFileItem"/> is in.
		/// </summary>
		/// <param name="filePath">The file path of the item.</param>
		/// <param name="listId">The list id of the container list.</param>
		/// <returns></returns>
        public static IntegerFsdsFileItemId GetMediaFolderItemIdFromFile(IFilePath filePath,
                                                IntegerFsdsListId listId)
        {
            string hexId;

            // Upper-cased first, so paths that differ only in case give the same item id.
            var folderHashBytes = Encoding.UTF8.GetBytes(filePath.OriginalPath.ToUpperInvariant());
            using (var sha1Provider = new SHA1Managed())
            {
                var hash = sha1Provider.ComputeHash(folderHashBytes);

                var id = new byte[8];
                // Only the first 8 bytes of the SHA-1 hash are kept, giving a 64-bit value.
                Array.Copy(hash, 0, id, 0, 8);

                hexId = BitConverter.ToString(id).Replace("-", string.Empty);
            }

            // Parsed as hex, so a leading byte of 0x80 or more gives a negative id.
            var folderId = long.Parse(hexId, NumberStyles.HexNumber);

            // The list id scales the item id by 31, so the same file in different lists gives
            // different ids. This addition can overflow and wrap around.
            var itemId = folderId + (listId.AsInt64 * 31);
            return new IntegerFsdsFileItemId(itemId);
		}
	}
}
