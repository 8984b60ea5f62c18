/*
 * Creates DataSourceSnapshot objects for a media source and has a DataSource save its state into
 * them. TakeSnapshot saves unconditionally, while TakeSnapshotIfNeverTakenBefore ignores a null
 * data source and saves only when the snapshot reports it does not yet exist. LoadSnapshot only
 * constructs the object and does not check Exists.
 */
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Source;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// Provides method to save and load data source snapshot
    /// </summary>
    public class DataSourceSnapshotManager
    {
        public void TakeSnapshot(DataSource dataSource)
        {
            IDataSourceSnapshot dsSnapshot = new DataSourceSnapshot(dataSource.MediaSource);
            dataSource.SaveDataSourceSnapshot(dsSnapshot);
        }

        public void TakeSnapshotIfNeverTakenBefore(DataSource dataSource)
        {
            if (dataSource != null)
            {
                IDataSourceSnapshot snapshot = new DataSourceSnapshot(dataSource.MediaSource);
                if (!snapshot.Exists)
                {
                    dataSource.SaveDataSourceSnapshot(snapshot);
                }
            }
        }

        public IDataSourceSnapshot LoadSnapshot(MediaSource mediaSource)
        {
            return new DataSourceSnapshot(mediaSource);
        }
    }
}
