/*
 * Declares a cached entry with an id, a settable hit count, a consistency token and a data
 * payload.
 */
namespace Torrora.Media.DataAccess.Accessors
{
    public interface IRecentInfo
    {
        long Id { get; } 
        int HitCount { get; set; }
        long ConsistencyToken { get; }
        object Data { get; }
    }
}
