/*
 * Key for matching media items, readable as a 32-bit integer; MediaItemMatchIndexer indexes items
 * by it.
 */
namespace Torrora.Media
{
    public interface IMatchSignature
    {
        int AsInt32 { get; }
    }
}
