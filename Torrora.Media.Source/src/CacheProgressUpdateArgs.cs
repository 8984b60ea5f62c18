/*
 * Event data for cache progress: file counts, current size and album-art tallies.
 */
using System;

namespace Torrora.Media.Source
{
    public class CacheProgressUpdateArgs : EventArgs
	{
		public Int32 CurrentFileCount;
		public Int32 TotalFileCount;
		public Boolean CurrentFileHasArt;
		public Int64 CurrentSize;
		public Int32 TotalFilesWithAlbumArt;
	}
}
