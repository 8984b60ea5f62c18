/*
 * Event data naming a reserved path and its parent directory.
 */
using System;

namespace Torrora.Common.Filesystem
{
	public class FileReservedEventArgs : EventArgs
	{
		public string OriginalPath { get; set; }
		public string Parent { get; set; }
	}
}
