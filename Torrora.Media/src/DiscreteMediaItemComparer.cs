/*
 * Treats two media items as equal when the hash codes of their location's full path match; a null
 * item hashes to zero.
 */
namespace Torrora.Media
{
    using System.Collections.Generic;

    public class DiscreteMediaItemComparer<TItem> : EqualityComparer<TItem> where TItem : class, IMediaItem
    {
        #region Public Methods and Operators

        public override bool Equals(TItem x, TItem y)
        {
            return this.GetHashCode(x) == this.GetHashCode(y);
        }

        public override int GetHashCode(TItem obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return obj.Location.FullPath.GetHashCode();
        }

        #endregion
    }
}
