namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IUpdateResult.
    /// </summary>
    public interface IUpdateResult
    {
        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Gets the warning message.
        /// </summary>
        string WarningMessage { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        string Result { get; }
    }
}
