using System.IO;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Format
{
	/// <summary>
	/// Treats two pictures as identical when their stream lengths are equal, since comparing the
	/// decoded image is not possible.
	/// </summary>
	public class PictureComparer : IMediaItemComparer
	{
		public bool MediaItemsAreIdentical(ILocation path1, ILocation path2, string fileExtension)
		{
			/*
			 * Determining if two pictures are the same is not 100% guaranteed.
			 * 
			 * We can't easily decompress JPEGs/etc, and the preview file always gets regenerated on import.
			 * And even if we decompressed it, the exported picture could have metadata changes that modify
			 * it slightly from the original. So we can't compare the two images.
			 * 
			 *  For the time being the best we can do is just make sure the files are the same size.
			 */

			using(var wrapper1 = new StreamWrapper(path1.StreamBuilder))
			using(var wrapper2 = new StreamWrapper(path2.StreamBuilder))
			{
				long length2;
				try
				{
					// A length of -1 never equals a real length, so a second file that cannot be
					// read counts as different.
					length2 = wrapper2.Length;
				}
				catch (IOException)
				{
					length2 = -1;
				}
				if(wrapper1.Length != length2)
				{
					return false;
				}
			}

			return true;
		}
	}
}
