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
    }
}
