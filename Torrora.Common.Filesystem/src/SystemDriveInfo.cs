using System.IO;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     ISystemDriveInfo over System.IO.DriveInfo for the drive of a local path.
	/// </summary>
	public class SystemDriveInfo : ISystemDriveInfo
	{
		private readonly DriveInfo _driveInfo;

		/// <exception cref="System.ArgumentException">The path names no drive (e.g. a UNC path).</exception>
		public SystemDriveInfo(string path)
		{
			_driveInfo = new DriveInfo(path);
		}

		public bool IsReady => _driveInfo.IsReady;
		public long AvailableFreeSpace => _driveInfo.AvailableFreeSpace;
		public string DriveFormat => _driveInfo.DriveFormat;
		public DriveType DriveType => _driveInfo.DriveType;
		public string Name => _driveInfo.Name;
		public DirectoryInfo RootDirectory => _driveInfo.RootDirectory;
		public long TotalFreeSpace => _driveInfo.TotalFreeSpace;
		public long TotalSize => _driveInfo.TotalSize;

		public string VolumeLabel
		{
			get { return _driveInfo.VolumeLabel; }
			set { _driveInfo.VolumeLabel = value; }
		}

		public bool IsSpaceAvailable(long sourceSize)
		{
			return sourceSize <= AvailableFreeSpace;
		}

		public override string ToString()
		{
			return _driveInfo.ToString();
		}
	}
}
