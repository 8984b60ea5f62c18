/*
 * Creates a RecentInfoCache for an info type, over a store opened at the file path
 * AccessorFilePaths gives for that type.
 */
namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryRecentInfoCache
    {
        private readonly AccessorFilePaths _accessorFilePaths;

        public AccessorFactoryRecentInfoCache(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        public RecentInfoCache<TKey, TValue> GetRecentInfoCache<TKey, TValue>(InfoType type)
            where TKey : class, IMediaRef
            where TValue : IRecentInfo
        {
            // GetRecentInfoCacheFilePath throws InvalidOperationException for every type except
            // PictureSelection. That is the only type this method can succeed for.
            var storage = DataAccessFactory.GetDataAccess<TValue>(type, _accessorFilePaths.GetRecentInfoCacheFilePath(type).ToString());
            return new RecentInfoCache<TKey, TValue>(storage);
        }
    }
}
