/*
 * Reports progress of info operations as a completed count against a total, both fixed at
 * construction.
 */
namespace Torrora.Media.FileSystem
{
    public class FileInfoStatus
    {
        public FileInfoStatus(int completedOperations, int totalOperations)
        {
            CompletedOperations = completedOperations;
            TotalOperations = totalOperations;
        }

        public int CompletedOperations
        {
            get;
            private set;
        }

        public int TotalOperations
        {
            get;
            private set;
        }

        public bool AreInfoOperationsComplete
        {
            // With a total of zero, any status counts as complete.
            get { return CompletedOperations >= TotalOperations; }
        }
    }
}
