namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Progress and outcome of loading a backup, including decryption and legacy loads.
    /// </summary>
    public enum BackupLoadState
    {
        NO_LOAD,
        LOADED,
        LOADING,
        NO_DATA,
        DECRYPTING,
        DECRYPT_FAILED,
        LEGACY_LOADING,
        LEGACY_LOAD_DONE,
        LEGACY_LOAD_FAILED,
        CANCELLED,
        // Name the callers use: no backup file is selected.
        UNSELECTED
    }
}
