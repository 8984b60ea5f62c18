using Torrora.Media.Common;
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
	/// <summary>
	/// Represents a unique id for an <see cref="IFsdsList"/> that uses a
	/// <see cref="IntegerMediaId"/> as it's internal representation.
	/// </summary>
	public class IntegerFsdsListId : IntegerMediaId, IMediaProviderRef
	{
        public IntegerFsdsListId(long id)
            : base(id)
        { }

        /// <summary>
        /// Gets an id for a <see cref="IntegerFsdsListId"/> from its folder path.
        /// </summary>
        /// <param name="folderPath">The folder path that this list represents.</param>
        /// <returns></returns>
        public static IntegerFsdsListId GetIntegerMediaFolderListIdFromFolder(IFolderPath folderPath)
        {
            // lower-casing the path is the most effective way for case insensitive hashing
            // this is only needed for the desktop because we will always save the path as 
            // it is seen on the desktop, and the device can deal with case insensitive paths
            // even if they are not what's on device.
            var hashCode = (uint)folderPath.OriginalPath.ToLowerInvariant().GetHashCode();
            // The cast to uint keeps list ids non-negative, in the range 0 to 4294967295.
            return new IntegerFsdsListId(hashCode);
        }

		/// <summary>
		/// Gets an id for a list of a folder under a root list folder. The folder path alone makes
		/// the id, so a root list (folder and root the same) gets the id its session folder has.
		/// </summary>
		public static IntegerFsdsListId GetIntegerMediaFolderListIdFromFolder(IFolderPath folderPath, IFolderPath rootFolderPath)
		{
			return GetIntegerMediaFolderListIdFromFolder(folderPath);
		}

		/// <summary>
		/// Gets an id for a <see cref="IntegerFsdsListId"/> from its folder path.
		/// </summary>
		/// <param name="devicePin">The device pin of the device it belongs to.</param>
		/// <param name="folderPath">The folder path that this list represents.</param>
		/// <returns></returns>
		public static IntegerFsdsListId GetIntegerMediaVirtualFolderListId(uint devicePin, IFolderPath folderPath)
		{
			// The pin goes in as upper-case hex ahead of the path; the path is not lower-cased
			// here, so this id is case sensitive.
			string packageString = string.Format("{0:X}{1}", devicePin, folderPath.OriginalPath);
			var hashCode = (uint)packageString.GetHashCode();
			return new IntegerFsdsListId(hashCode);
		}
	}
}
