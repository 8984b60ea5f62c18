/*
 * Limits mouse selection on track rows to albums whose AlbumListView allows it, and forwards focus
 * changes to that list's SetSelectedItem. A left press with Shift held never reaches the base
 * handler here. Zero-size Shift clicks on tracks reach UpdateShiftSelect through the rubber-band
 * handler instead.
 */
using System.Windows;
using System.Windows.Input;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;

namespace CalneVio.Media.Controls
{
    internal class AlbumTracksListViewItem : CustomListViewItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!KeyboardUtils.IsShiftDown)
            {
                var listView = ((DependencyObject) e.Source).GetAncestor(typeof (AlbumListView)) as AlbumListView;

                if (listView.CanSelectTracks)
                {
                    base.OnMouseLeftButtonDown(e);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Button release reaches the base handler only when rubber banding is off, dragging is
            // on, and the enclosing album list allows track selection.
            if (!IsRubberBandEnabled && IsDragEnabled)
            {
                var listView = ((DependencyObject) e.Source).GetAncestor(typeof(AlbumListView)) as AlbumListView;

                if (listView.CanSelectTracks)
                {
                    base.OnMouseLeftButtonUp(e);
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            var listView = ((DependencyObject) e.Source).GetAncestor(typeof(AlbumListView)) as AlbumListView;
            // Every focus change on a track is reported to the enclosing list, even when the base
            // handler has already processed it.
            listView.SetSelectedItem(e);
        }
    }
}
