/*
 * Task states; None aliases Pending at 0, InProgress aliases Active at 2, and Complete and Success
 * alias Done at 3.
 */
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Defines the task status
    /// </summary>
    public enum TaskStatus
    {
        Pending = 0,
        Cancelled,
        Active,
        Done,
        Failed,
        DoneWithWarnings,
        None = Pending,
        InProgress = Active,
        Complete = Done,
        Success = Done
    }
}
