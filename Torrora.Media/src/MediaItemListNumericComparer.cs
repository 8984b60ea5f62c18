using System;
using System.Collections;
using Torrora.Media.Music;

namespace Torrora.Media
{
	/// <summary>
	/// Sorts media lists in numeric order.
	/// </summary>
	public class MediaItemListNumericComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Compares two lists numerically by Count.
		/// </summary>
		public int Compare(object x, object y)
		{
			IMediaItemList<IMusicTrack> mediaListA = x as IMediaItemList<IMusicTrack>;
			IMediaItemList<IMusicTrack> mediaListB = y as IMediaItemList<IMusicTrack>;

			if (mediaListA != null && mediaListB != null)
			{
				// B is compared with A, so larger counts sort first.
				return mediaListB.Count.CompareTo(mediaListA.Count);
			}
			else
			{
				throw new ArgumentException(string.Format("Object of type {0} is not comparable to {1}", x.GetType(), y.GetType()));
			}
		}

		#endregion
	}
}
