/*
 * Album row container. It passes left-button presses and releases on to the base selection logic
 * only when they land outside the nested tracks list and the parent AlbumListView allows album
 * selection. It reports each focus gain to the parent's SetSelectedItem so the anchor is recorded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;

namespace CalneVio.Media.Controls
{
    public class AlbumListViewItem : CustomListViewItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var ancestorListView = (AlbumListView)((DependencyObject)e.Source).GetAncestor(typeof(AlbumListView));

            if (!TrackListIsAncestor(e.OriginalSource as DependencyObject) && ancestorListView.CanSelectAlbums)
            {
                base.OnMouseLeftButtonDown(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var ancestorListView = (AlbumListView)((DependencyObject)e.Source).GetAncestor(typeof(AlbumListView));
            
            if (!TrackListIsAncestor(e.OriginalSource as DependencyObject) && ancestorListView.CanSelectAlbums)
            {
                base.OnMouseLeftButtonUp(e);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            var ancestorListView = (AlbumListView)((DependencyObject)e.Source).GetAncestor(typeof(AlbumListView));
            if (ancestorListView != null)
            {
                ancestorListView.SetSelectedItem(e);
            }
        }

        /// <summary>
        /// True when the source lies inside a nested AlbumTracksListView, so clicks on tracks never
        /// select the album row.
        /// </summary>
        private bool TrackListIsAncestor(DependencyObject source)
        {
            return source.GetAncestor(typeof(AlbumTracksListView)) != null;
        }
    }
}
