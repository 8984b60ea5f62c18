/*
 * Priority levels and sort directions for collections, each with implicit values counted from
 * zero.
 */
namespace Torrora.Common.Utilities.Collection
{
    /// <summary>Lower values are served first.</summary>
    public enum PriorityLevel
    {
        High,
        Medium,
        Normal
    }

    public enum SortDirection
    {
        LowestToHighest,
        HighestToLowest
    }
}
