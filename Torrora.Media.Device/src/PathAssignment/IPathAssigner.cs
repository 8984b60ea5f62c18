using Torrora.Common.Filesystem;

namespace Torrora.Media.Device.PathAssignment
{
	/// <summary>
	/// Represents an object that determines a free path for an item on one specific device.
	/// The device has specific notions of where items in various categories should be located.
	/// For instance: Audio vs. Video vs. Image, user lists, etc.
	/// The item went through normalization, and has an item path assigned to it.
	/// 
	/// The item path provides partial information about preferred media categories. The item path
	/// can be different for different host platforms.
	/// </summary>
	public interface IPathAssigner
	{
		/// <summary>
		/// Returns a full path that is suitable for the state of the media on the device right now.
		/// The device state may change while the item is being transferred.
		/// The parameter avoidDiskChecks determines whether to only do basic checks so that the actual write operation can catch any subtle errors.
		/// </summary>
		IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, IFolderPath preferredParentFolder);

		/// <summary>
		/// Communicates that an exact path has been assigned. This can be a path as originally assigned,
		/// or a path for the same device that was updated to handle file name collisions.
		/// </summary>
		void SetUsedPath(IMediaItem item, IFullPath existingPath);
	}
}
