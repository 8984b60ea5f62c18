/*
 * Sync action kinds; SyncImmediately is an alias of Sync at 0.
 */
namespace CalneVio.Common.ViewModel
{
    public enum SyncApplyType
    {
        Sync = 0,
        Apply,
        SyncAll,
        SyncImmediately = Sync,
        Modern32
    }
}
