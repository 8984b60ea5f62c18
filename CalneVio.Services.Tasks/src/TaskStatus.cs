/*
 * Immutable progress snapshot holding the total number of operations and how many have completed.
 */
namespace CalneVio.Services.Tasks
{
    public class TaskStatus
    {
        public TaskStatus(int totalOperations, int completedOperations)
        {
            TotalOperations = totalOperations;
            CompletedOperations = completedOperations;
        }

        public int TotalOperations { get; private set; }
        public int CompletedOperations { get; private set; }
    }
}
