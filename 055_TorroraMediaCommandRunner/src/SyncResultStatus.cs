namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// Overall outcome stored in SyncResult.Status.
    /// </summary>
    public enum SyncResultStatus
    {
        Ok,
        Interrupted,
        UnexpectedException,
        Canceled,
        Overflow,
        NoSpace,
        UnauthorizedAccessException,
        // Names the sync engine (061) uses.
        Success = Ok, Passed = Ok, Default = Ok, Error = UnexpectedException, Aborted = Canceled, Disconnect = Interrupted,
        SelectionOverflow = Overflow, SelectionCannotFit = NoSpace, SyncFinishedInsufficientSpace = NoSpace, Partial,
    }
}
