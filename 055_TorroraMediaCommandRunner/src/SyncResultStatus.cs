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
        UnauthorizedAccessException
    }
}
