namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The enum used to identify specific device software update tasks.
    /// </summary>
    public enum UpdateTask
    {
        /// <summary>
        /// The values run from zero in the order the update is performed: download, extract, load
        /// the OS image, then install.
        /// </summary>
        DownloadModules,
        ExtractBars,
        LoadOSImage,
        /// <summary>
        /// The numbers are implicit, so reordering these members changes which value maps to each
        /// task.
        /// </summary>
        InstallBars
    }

    /// <summary>
    /// The interface for ITaskInfo.
    /// </summary>
    public interface ITaskInfo
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        int ID { get; }
    }
}
