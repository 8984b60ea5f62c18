/*
 * Event data giving the target file path for a selected volume.
 */
namespace Torrora.Media.Transport
{
	using System;
	using Torrora.Common.Filesystem;

	public class VolumeSelectedEventArgs : EventArgs
	{
		public IFilePath TargetPath { get; set; }
	}
}
