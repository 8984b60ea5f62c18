/*
 * Helpers that compare media items by match signature and read a signature from an item that may
 * not be matchable.
 */
namespace Torrora.Media
{
    public static class MatchableMediaItemExtensions
    {
        public static bool Matches(this IMatchableMediaItem item, IMediaItem other)
        {
            var otherMatchableItem = other as IMatchableMediaItem;

            // A non-matchable or null other item never matches.
            if (otherMatchableItem == null)
            {
                return false;
            }

            // Equality comes from the signature's Equals, so for MatchSignature types both the
            // runtime type and the match string must agree.
            return item.MatchSignature.Equals(otherMatchableItem.MatchSignature);
        }

        /// <summary>
        /// The item's match signature, when it is a matchable item.
        /// </summary>
        public static bool TryGetMatchSignature(this IMediaItem item, out IMatchSignature matchSignature)
        {
            var matchableItem = item as IMatchableMediaItem;
            matchSignature = matchableItem == null ? null : matchableItem.MatchSignature;
            return matchableItem != null;
        }
    }
}
