namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IAlxLoaderEventHandler.
    /// </summary>
    public interface IAlxLoaderEventHandler
    {
        /// <summary>
        /// Called when an operation fails.
        /// </summary>
        /// <param name="errorDescription">the error description</param>
        void OnOperationError(string errorDescription);

        /// <summary>
        /// Called when an operation progresses.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="taskDescription">the task description</param>
        /// <param name="subTaskDescription">the sub task description</param>
        void OnOperationProgress(double value, string taskDescription, string subTaskDescription);

        /// <summary>
        /// Called when the cancellable state changes.
        /// </summary>
        /// <param name="cancellable">whether or not the operation is cancellable</param>
        void OnCancelStateChange(bool cancellable);
    }
}
