/*
 * Three modes for updating existence status; Synchronous and Aysnchronous alias the values 0 and
 * 2.
 */
namespace Torrora.Media.Sync
{
    public enum ExistsStatusUpdateType
    {
        AllAndIDontMindWaiting = 0,
        NotFoundOnMissingDrives = 1,
        OptimisticAll = 2,
        Synchronous = AllAndIDontMindWaiting, Aysnchronous = OptimisticAll
    }
}
