namespace CalneVio.Services.Device.BackupRestore
{
    /// <summary>
    /// A database held in a backup file (an entry of IBackupDatabaseList).
    /// </summary>
    public interface IBackupDatabaseInformation : IDatabaseInformation
    {
    }
}
