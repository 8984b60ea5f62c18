namespace Torrora.Media
{
    public static class MatchableMediaItemExtensions
    {
        public static bool Matches(this IMatchableMediaItem item, IMediaItem other)
        {
            // A non-matchable item, or null, never matches.
            var otherMatchableItem = other as IMatchableMediaItem;

            if (otherMatchableItem == null)
            {
                return false;
            }

            return item.MatchSignature.Equals(otherMatchableItem.MatchSignature);
        }
    }
}
