/*
 * Read-only progress of a task and of a nested sub-task, each with a description, a value and an
 * availability flag.
 */
namespace CalneVio.Services.Common
{
    public interface IProgressInformation
    {
        string Description { get; }
        float Progress { get; }
        bool IsIncrementalProgressAvailable { get; }

        string DescriptionSubTask { get; }
        float ProgressSubTask { get; }
        bool IsIncrementalProgressSubTaskAvailable { get; }
    }
}
