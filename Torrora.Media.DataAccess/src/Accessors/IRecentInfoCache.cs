/*
 * Declares a cache of IRecentInfo entries keyed by media reference, with Load and Save, lookups
 * that can take a consistency token, and Add.
 */
namespace Torrora.Media.DataAccess.Accessors
{
	public interface IRecentInfoCache
	{
		void Load();
		bool TryGetInfo(IMediaRef id, out IRecentInfo info);
		bool TryGetInfo(IMediaRef id, out IRecentInfo info, long consistencyToken);
		void  Add(IMediaRef id, IRecentInfo info);
		int Count { get; }
		void Save();
		void Save(bool force);
	}
}
