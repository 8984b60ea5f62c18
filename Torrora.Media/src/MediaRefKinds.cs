namespace Torrora.Media
{
	/// <summary>
	/// Marks the ids of items that hold other items (lists, albums, folders); callers tell list ids
	/// from item ids by it (SyncTotals, SyncControllerProxy).
	/// </summary>
	public interface IMediaProviderRef : IMediaRef
	{
	}

	/// <summary>
	/// Marks the ids of single media items (tracks, files, album art).
	/// </summary>
	public interface IMediaItemRef : IMediaRef
	{
	}
}
