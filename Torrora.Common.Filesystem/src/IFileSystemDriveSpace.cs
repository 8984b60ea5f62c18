namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Space figures for a drive, all in bytes.
	/// </summary>
	public interface IFileSystemDriveSpace
	{
		long CapacityBytes { get; }
		long FreeBytes { get; }

		/// <summary>
		/// [NTFS] Cluster size is the smallest amount of disk space that can be used to hold a file. 
		/// When files do not use the entire amount of space the cluster, the unused space is called slack.
		/// </summary>
		int BytesPerCluster { get; }

		/// <summary>
		/// [FAT32] The maximum file size on a FAT or HPFS partition is 4 gigabytes.
		/// All newer file systems will go up to an exabyte or higher.
		/// </summary>
		long MaxFileSize { get; }
	}
}
