/*
 * Decides, on each mouse press inside an album list, whether rubber-band selection should run or
 * the press belongs to an album row or track. It then sets whether the pressed item can be
 * dragged. Subclasses supply the list box and the item area. The constructor passes both to the
 * album rubber-band handler as delegates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.Handlers;
using CalneVio.Common.View;

namespace CalneVio.Media.Controls
{
    public abstract class RubberBandViewAlbum : RubberBandView
    {
        protected RubberBandViewAlbum()
        {
            // Method groups are passed rather than their results, so the subclass overrides run
            // only when the handler calls them, after construction has finished.
            RubberBandHandler = new AlbumListViewRubberBandHandler(GetListBox, GetItemArea);
        }

        protected abstract override Rect GetItemArea(Rect itemRect);

        protected abstract override ListBox GetListBox();

        protected override void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            AlbumListViewItem albumListItem = sender as AlbumListViewItem;
            AlbumTracksListViewItem trackItem = GetTrackItemFromOriginalSource(args);
            bool isTrackClick = trackItem != null && trackItem.IsSelected;
            bool isAlbumRowClick = albumListItem != null && albumListItem.IsSelected && trackItem == null;
            bool isTrackClickPanel = trackItem != null && trackItem.GetIsItemContent(args.OriginalSource as DependencyObject);
            bool isAlbumRowClickPanel = albumListItem != null && albumListItem.GetIsItemContent(args.OriginalSource as DependencyObject);
            // Any one of the four cases turns the rubber band off: a selected track, a selected
            // album row pressed outside every track, or the content area of either item.
            bool isGridView = isTrackClick || isAlbumRowClick || isTrackClickPanel || isAlbumRowClickPanel;
            RubberBandHandler.IsRubberBandEnabled = !(isGridView);

            // When the press is inside a track, the track item wins over its enclosing album row
            // for drag eligibility.
            ICustomListBoxItem item = ((object)trackItem ?? albumListItem) as ICustomListBoxItem;
            SetIsDragEnabledOnItemPreviewMouseDown(item);
        }

        private AlbumTracksListViewItem GetTrackItemFromOriginalSource(MouseButtonEventArgs args)
        {
            // A source that is not a FrameworkElement is first walked up to its nearest
            // FrameworkElement ancestor before searching for the enclosing track item.
            FrameworkElement fe = args.OriginalSource as FrameworkElement ?? ((DependencyObject)args.OriginalSource).GetAncestor<FrameworkElement>();
            return fe.GetAncestor(typeof(AlbumTracksListViewItem)) as AlbumTracksListViewItem;
        }
    }
}
