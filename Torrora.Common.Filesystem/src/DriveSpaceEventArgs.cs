/*
 * Event data carrying a drive's free space in bytes, from constructor or property.
 */
using System;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Filesystem
{
	public class DriveSpaceEventArgs : EventArgs
	{
		public DriveSpaceEventArgs()
		{
		}

		public DriveSpaceEventArgs( long freeSpace )
		{
			FreeSpace = freeSpace;
		}

		public long FreeSpace { get; set; }
	}
}
