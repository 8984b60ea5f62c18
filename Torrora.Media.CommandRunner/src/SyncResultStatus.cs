/*
 * Final state of a sync run, with alias names mapped onto the seven base values so the different
 * callers' names compare equal. Partial is the one alias that gets a value of its own, 7, one past
 * UnauthorizedAccessException's 6. Because aliases share values, converting a status to text may
 * give any of its names.
 */
namespace Torrora.Media.CommandRunner
{
    public enum SyncResultStatus
    {
        Ok,
        Interrupted,
        UnexpectedException,
        Canceled,
        Overflow,
        NoSpace,
        UnauthorizedAccessException,
        // Names the sync engine (Torrora.Media.Sync) uses.
        Success = Ok, Passed = Ok, Default = Ok, Error = UnexpectedException, Aborted = Canceled, Disconnect = Interrupted,
        SelectionOverflow = Overflow, SelectionCannotFit = NoSpace, SyncFinishedInsufficientSpace = NoSpace, Partial = UnauthorizedAccessException + 1,
        // Names the media feature module (CalneVio.Media) uses.
        Done = Ok, Unexpected = UnexpectedException, UnexpectedExceptionTerminated = UnexpectedException,
        IOAccessIssue = UnauthorizedAccessException, UnauthorizedAccessForFolderTerminated = UnauthorizedAccessException,
        UserInterrupted = Interrupted, Cancelled = Canceled, UserCanceledTerminated = Canceled, OutOfSpace = NoSpace,
        DestinationFull = NoSpace, StorageExceededTerminated = NoSpace, FilenameOverflowTerminated = Overflow,
        // Names the Documents feature (CalneVio.Documents) uses.
        Failure = Interrupted, AccessViolationOnDevice = UnauthorizedAccessException, NoSpaceOnDevice = NoSpace,
    }
}
