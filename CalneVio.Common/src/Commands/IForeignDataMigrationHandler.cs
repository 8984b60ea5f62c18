using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Commands
{
    /// <summary>
    /// Exposes the functionality required to migrate data
    /// from another data source to a GallaVia device
    /// </summary>
    public interface IForeignDataMigrationHandler
    {
        /// <summary>
        /// The data source headline.
        /// </summary>
        string DataSourceHeadline { get; }

        /// <summary>
        /// The data source description.
        /// </summary>
        string DataSourceDescription { get; }

        /// <summary>
        /// Options to be shown before starting the data migration
        /// </summary>
        ViewModelBase DataOptionsViewModel { get; }

        /// <summary>
        /// The backup task
        /// </summary>
        TaskViewModel BackupDataTaskViewModel { get; }

        /// <summary>
        /// The restore task
        /// </summary>
        TaskViewModel RestoreDataTaskViewModel { get; }

        /// <summary>
        /// Sets the GallaVia device that will be restored
        /// </summary>
        /// <param name="targetDevice">The device to restore.</param>
        bool SetTargetDevice(object targetDevice);
    }
}
