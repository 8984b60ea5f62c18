namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for ITaskUpdateSummary.
    /// </summary>
    public interface ITaskUpdateSummary
    {
        /// <summary>
        /// Gets the tasks.
        /// </summary>
        ITaskInfo[] Tasks { get; }
    }
}
