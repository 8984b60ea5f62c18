namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The progress update type.
    /// </summary>
    public enum ProgressUpdateType
    {
        /// <summary>
        /// The Begin and End values come in pairs for each task and sub-task. Progress values
        /// report movement between them.
        /// </summary>
        TaskBegin,
        TaskEnd,
        SubTaskBegin,
        SubTaskEnd,
        /// <summary>
        /// For Progress updates, the OverrallProgress and SubTaskProgress fields give the step
        /// counts, CurrentStep out of TotalSteps.
        /// </summary>
        Progress,
        // Names the callers use.
        PUT_START_NEW_TASK = TaskBegin,
        PUT_GENERIC_PROGRESS = Progress
    }

    /// <summary>
    /// The interface for IProgressUpdateSummary.
    /// </summary>
    public interface IProgressUpdateSummary
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        ProgressUpdateType Type { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the task id.
        /// </summary>
        int TaskID { get; }

        /// <summary>
        /// Gets the current sub task.
        /// </summary>
        int CurrentSubTask { get; }

        /// <summary>
        /// Gets the total sub tasks.
        /// </summary>
        int TotalSubTasks { get; }

        /// <summary>
        /// Gets the overall progress.
        /// </summary>
        IProgressInfo OverrallProgress { get; }

        /// <summary>
        /// Gets the sub task progress.
        /// </summary>
        IProgressInfo SubTaskProgress { get; }
    }
}
