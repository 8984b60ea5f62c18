/*
 * Four backup repetition periods; the upper-case members are aliases holding the same numeric
 * values.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum AutoBackupFrequency
    {
        Daily,
        Weekly,
        BiWeekly,
        Monthly,
        // Names the callers use (FrequencyType).
        DAILY = Daily,
        WEEKLY = Weekly,
        BIWEEKLY = BiWeekly,
        MONTHLY = Monthly
    }
}
