/*
 * Orders two music-track lists by their Name using string CompareTo, for use with the non-generic
 * IComparer sorting APIs.
 */
using System;
using System.Collections;
using Torrora.Media.Music;

namespace Torrora.Media
{
	/// <summary>
	/// Sorts media lists alphabetically.
	/// </summary>
	public class MediaItemListAlphabeticComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Compares two lists alphabetically by name.
		/// </summary>
		public int Compare(object x, object y)
		{
			IMediaItemList<IMusicTrack> mediaListA = x as IMediaItemList<IMusicTrack>;
			IMediaItemList<IMusicTrack> mediaListB = y as IMediaItemList<IMusicTrack>;

			if (mediaListA != null && mediaListB != null)
			{
				return mediaListA.Name.CompareTo(mediaListB.Name);
			}
			else
			{
				// Either argument not being a music-track list ends in an ArgumentException naming
				// both runtime types.
				throw new ArgumentException(string.Format("Object of type {0} is not comparable to {1}", x.GetType(), y.GetType()));
			}
		}

		#endregion
	}
}
