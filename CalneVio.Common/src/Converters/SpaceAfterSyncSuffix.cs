/*
 * Selectors for space figures; FreeSapce aliases SpaceLeft at 0, and True and Yes alias
 * SpaceAfterSync at 1.
 */
namespace CalneVio.Common.Converters
{
    public enum SpaceAfterSyncSuffix
    {
        SpaceLeft = 0,
        SpaceAfterSync,
        SpaceUsed,
        SpaceRemaining,
        SpaceAvailable,
        FreeSapce = SpaceLeft,
        True = SpaceAfterSync,
        Yes = SpaceAfterSync,
        DocumentsOnly
    }
}
