/*
 * Describes a volume: its root folder, whether a path lies on it, readiness and drive-kind checks,
 * and space or drive details read under a refresh policy.
 */
namespace Torrora.Common.Filesystem
{
	public interface IFileVolume
	{
		IFolderPath RootFolder { get; }
		bool IsPartOfVolume(IFullPath path);

		bool IsFixed();

		IFileSystemDriveSpace GetDriveSpace(DriveRefreshPolicy driveRefreshPolicy);

		ISystemDriveInfo GetDriveInfo(DriveRefreshPolicy driveRefreshPolicy);

		bool IsReady();

		bool IsCdRom();

		bool IsNetworkVolume();
	}
}
