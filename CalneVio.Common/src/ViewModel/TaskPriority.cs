/*
 * High is 1 and Low is 2, so comparing the numbers does not rank priority.
 */
namespace CalneVio.Common.ViewModel
{
    public enum TaskPriority
    {
        Normal = 0,
        High,
        Low,
    }
}
