/*
 * Lists how often automatic backups can repeat, from daily to monthly.
 */
namespace CalneVio.BackupRestore.Model
{
    public enum AutoBackupFrequency
    {
        Daily,
        Weekly,
        BiWeekly,
        Monthly,
    }
}
