/*
 * Orders MusicTrackViewModel items by track number only, scaled by the column's sort direction.
 * Pairs with a null or non-track operand compare equal.
 */
using System.ComponentModel;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.ViewModel.Music
{
    public class TrackOrderComparer : ColumnComparer
    {
        public TrackOrderComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var tx = x as MusicTrackViewModel;
            var ty = y as MusicTrackViewModel;

            if (tx != null && ty != null)
            {
                // Tracks with equal numbers give 0 whatever the direction.
                return ColumnDirectionAsInt * tx.Track.TrackNumber.CompareTo(ty.Track.TrackNumber);
            }

            return 0;
        }
    }
}
