/*
 * Orders MusicTrackViewModel items by genre name, then artist name, album name and track number.
 * Pairs with a null or non-track operand compare equal.
 */
using System.ComponentModel;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.ViewModel.Music
{
    public class TrackGenreComparer : ColumnComparer
    {
        public TrackGenreComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var tx = x as MusicTrackViewModel;
            var ty = y as MusicTrackViewModel;

            if (tx != null && ty != null)
            {
                // Only the genre key is multiplied by ColumnDirectionAsInt. The artist, album and
                // track-number keys are passed unscaled, whatever the sort direction.
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * tx.Track.Genre.Name.CompareTo(ty.Track.Genre.Name),
                    () => tx.Track.Artist.Name.CompareTo(ty.Track.Artist.Name),
                    () => tx.Track.Album.Name.CompareTo(ty.Track.Album.Name),
                    () => tx.Track.TrackNumber.CompareTo(ty.Track.TrackNumber));
            }

            return 0;
        }
    }
}
