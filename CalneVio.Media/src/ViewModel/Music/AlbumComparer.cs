/*
 * Orders music list items by Name, scaled by the column's sort direction. Any pair where either
 * operand is not a MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>, including null,
 * compares as equal.
 */
using System.ComponentModel;
using CalneVio.Common.Extensions;
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Music
{
    public class AlbumComparer : ColumnComparer
    {
        public AlbumComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var ax = x as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
            var ay = y as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;

            if (ax != null && ay != null)
            {
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * ax.Name.CompareTo(ay.Name));
            }

            // Mismatched or null operands give 0, so they keep no defined order relative to each
            // other.
            return 0;
        }
    }
}
