namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IProgressInfo.
    /// </summary>
    public interface IProgressInfo
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the total steps.
        /// </summary>
        int TotalSteps { get; }

        /// <summary>
        /// Gets the current step.
        /// </summary>
        int CurrentStep { get; }
    }
}
