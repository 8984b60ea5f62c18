namespace CalneVio.BackupRestore.Model
{
    /// <summary>
    /// How much a backup covers: everything, a quick set or a chosen set.
    /// </summary>
    public enum BackupOptionsType
    {
        Full,
        Quick,
        Custom,
        // Name the callers use.
        Customize = Custom,
    }
}
