/*
 * Two states a library change can report: finished, or still in progress.
 */
namespace Torrora.Media.FileSystem
{
    public enum LibraryChangeStatus
    {
        LibraryChanged,
        LibraryChanging,
    }
}
