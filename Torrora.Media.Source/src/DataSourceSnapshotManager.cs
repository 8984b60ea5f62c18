/*
 * Wraps media sources in snapshots: TakeSnapshot builds one from a data source and has that source
 * save it, while LoadSnapshot only builds one.
 */
namespace Torrora.Media.Source
{
    public class DataSourceSnapshotManager
    {
        public void TakeSnapshot(DataSource dataSource)
        {
            IDataSourceSnapshot snapshot = new DataSourceSnapshot(dataSource.MediaSource);
            dataSource.SaveDataSourceSnapshot(snapshot);
        }

        public IDataSourceSnapshot LoadSnapshot(MediaSource mediaSource)
        {
            return new DataSourceSnapshot(mediaSource);
        }
    }
}
