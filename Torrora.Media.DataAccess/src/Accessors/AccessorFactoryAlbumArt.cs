/*
 * Creates album-art readers and writers, each over a store that DataAccessFactory returns for the
 * album art settings file path on every call. The writer's constructor calls Create on its store,
 * so getting a writer prepares that store for new records.
 */
namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryAlbumArt
    {
        private readonly AccessorFilePaths _accessorFilePaths;

        public AccessorFactoryAlbumArt(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        public AlbumArtInfoReader GetAlbumArtInfoReader()
        {
            var storage = DataAccessFactory.GetDataAccess<AlbumArtInfo>(InfoType.AlbumArt, _accessorFilePaths.AlbumArtSettingsFilePath.ToString());
            return new AlbumArtInfoReader(storage);
        }

        public AlbumArtInfoWriter GetAlbumArtInfoWriter()
        {
            var storage = DataAccessFactory.GetDataAccess<AlbumArtInfo>(InfoType.AlbumArt, _accessorFilePaths.AlbumArtSettingsFilePath.ToString());
            return new AlbumArtInfoWriter(storage);
        }
    }
}
