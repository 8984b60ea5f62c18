/*
 * Orders media item rows for a status column sort. It compares three keys in order: whether the
 * item is queued for delete, then its status value, then its file name. The first two keys are
 * multiplied by the column direction.
 */
using System;
using System.ComponentModel;
using CalneVio.Common.Extensions;


namespace CalneVio.Media.ViewModel.FileSystem
{
    public class MediaItemStatusComparer : ColumnComparer
    {
        public MediaItemStatusComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MediaItemViewModel;
            var secondTrackViewModel = y as MediaItemViewModel;

            // If either argument is not a MediaItemViewModel, the pair is reported as equal (0).
            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // bool.CompareTo puts false before true, so a queued-for-delete item against one
                // that is not gives 1 times the direction factor. The file-name key is not
                // multiplied by the direction, so names stay ascending in both sort directions.
                return Music.ComparisonHelper.CompareMany
                    (
                        () =>
                        ColumnDirectionAsInt *
                        (firstTrackViewModel.MediaItem.LastKnownStatus == Torrora.Media.MediaItemStatus.QueuedForDelete).
                            CompareTo(
                                secondTrackViewModel.MediaItem.LastKnownStatus == Torrora.Media.MediaItemStatus.QueuedForDelete),
                       () =>
                       ColumnDirectionAsInt *
                       firstTrackViewModel.MediaItem.LastKnownStatus.CompareTo(
                           secondTrackViewModel.MediaItem.LastKnownStatus),
                       () => firstTrackViewModel.MediaItem.FilePath.FileName.CompareTo(
                           secondTrackViewModel.MediaItem.FilePath.FileName)
                    );
            }

            return 0;
        }
    }
}
