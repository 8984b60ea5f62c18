/*
 * Thrown by TaskGroup.AddTask once the group is cancelled; handlers catching
 * ThreadCancelledException also catch it.
 */
using Torrora.Common.Utilities;

namespace CalneVio.Services.Tasks.Exceptions
{
    public sealed class TaskGroupCancelledException : ThreadCancelledException
    {
        public TaskGroupCancelledException(string reason) : base(reason)
        {
        }
    }
}
