/*
 * Creates video info readers and writers over a store at the current video info file path. Only
 * the reader path first asks LibraryIdVersionManager to remove the cache file named with the V602
 * library id. The writer's constructor calls Create on its store.
 */
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryVideoInfo
    {
        private readonly AccessorFilePaths _accessorFilePaths;

        public AccessorFactoryVideoInfo(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        public VideoInfoReader GetVideoInfoReader()
        {
            LibraryIdVersionManager manager = new LibraryIdVersionManager();
            // Runs on every reader request, before the current store is opened.
            manager.TryRemoveInformationCache(_accessorFilePaths.VideoInfoFilePathV602);

            DataAccessApi<VideoInfo> storage = DataAccessFactory.GetDataAccess<VideoInfo>(InfoType.VideoInfo, _accessorFilePaths.VideoInfoFilePath.ToString());
            return new VideoInfoReader(storage);
        }

        public VideoInfoWriter GetVideoInfoWriter()
        {
            var storage = DataAccessFactory.GetDataAccess<VideoInfo>(InfoType.VideoInfo, _accessorFilePaths.VideoInfoFilePath.ToString());
            return new VideoInfoWriter(storage);
        }
    }
}
