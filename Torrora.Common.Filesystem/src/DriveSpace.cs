namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Capacity and free space of a volume. The volume query gives no file size limit, so MaxFileSize is unbounded.
	/// </summary>
	public class DriveSpace : IFileSystemDriveSpace
	{
		public DriveSpace(long capacityBytes, long freeBytes, int bytesPerCluster)
		{
			CapacityBytes = capacityBytes;
			FreeBytes = freeBytes;
			BytesPerCluster = bytesPerCluster;
			MaxFileSize = long.MaxValue;
		}

		public long CapacityBytes { get; private set; }
		public long FreeBytes { get; private set; }
		public int BytesPerCluster { get; private set; }
		public long MaxFileSize { get; private set; }
	}
}
