/*
 * Any type that carries a match signature, the key that MediaItemMatchIndexer looks items up by.
 */
namespace Torrora.Media
{
    public interface IMatchableMediaItem
    {
        IMatchSignature MatchSignature { get; }
    }
}
