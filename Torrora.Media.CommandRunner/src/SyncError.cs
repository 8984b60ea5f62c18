/*
 * Kinds of file problem a sync result records, including both combined.
 */
namespace Torrora.Media.CommandRunner
{
    public enum SyncError
    {
        None,
        FilesNotFound,
        UnsupportedFiles,
        BothFilenotfoundAndUnsupported,
        FilesDidNotFit
    }
}
