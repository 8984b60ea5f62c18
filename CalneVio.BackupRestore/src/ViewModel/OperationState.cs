namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// How an operation ended. NONE means it has not finished yet.
    /// </summary>
    public enum OperationState
    {
        NONE,
        DONE,
        CANCEL,
        EXCEPTION,
        // Names the callers use: HasError is done with errors in some categories.
        HasError,
        NULL = NONE,
    }
}
