/*
 * Identifies who owns scheduled work; work items and scheduler queries refer to it.
 */
namespace CalneVio.Services.Common.Scheduler
{
    public interface ISchedulerClient
    {
        string Name { get;}
    }
}
