/*
 * Drives rubber-band (drag rectangle) selection for an album list. Outside album mode it defers to
 * the base list-box behaviour. In album mode it hit-tests each realized album's header against the
 * selection rectangle, then, for albums that end up unselected, tests each of their tracks. Every
 * rectangle is mapped into the scroll viewer and shifted by the scroll offsets, so it can be
 * compared with the selection area. A zero-size selection counts as a click: IsSimpleClick selects
 * or shift-extends the item under it and stops the pass early.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalneVio.Common.Extensions;
using CalneVio.Common.Handlers;
using CalneVio.Common.Utils;

namespace CalneVio.Media.Controls
{
    public class AlbumListViewRubberBandHandler : ListBoxRubberBandHandler
    {
        internal AlbumListViewRubberBandHandler(Func<ListBox> getListBox, Func<Rect, Rect> getItemArea)
            : base(getListBox, getItemArea)
        {
        }

        /// <summary>
        /// On the first update of a gesture, saved selection states are cleared. In Replace mode
        /// the existing selection is also cleared before anything is hit-tested.
        /// </summary>
        public override void UpdateSelection(Rect selectionArea, RubberBandUpdateMode updateMode, bool isInitialUpdate)
        {
            var list = (AlbumListView) GetListBox();

            if (list == null)
            {
                return;
            }

            if (list.CurrentAlbumViewMode != AlbumViewMode.Album)
            {
                base.UpdateSelection(selectionArea, updateMode, isInitialUpdate);
                return;
            }

            if (isInitialUpdate)
            {
                _initialSelectionStates.Clear();

                if (updateMode == RubberBandUpdateMode.Replace)

                {
                    list.UnselectAllItems();
                }

                list.Focus();
            }

            var scrollViewer = list.GetFirstChild<ScrollViewer>();

            // ContainerFromIndex returns null for containers that are not generated, and disabled
            // albums are skipped too, so only realized, enabled albums take part.
            for (int j = 0; j < list.Items.Count; j++)
            {
                var item = (ListBoxItem) list.ItemContainerGenerator.ContainerFromIndex(j);

                if (item == null || !item.IsEnabled)
                {
                    continue;
                }

                var childListView = item.GetChild<AlbumTracksListView>();
                Rect childListBounds = VisualTreeHelper.GetDescendantBounds(childListView);

                var headerPresenter = item.GetChild<ContentPresenter>();
                // The header rectangle starts at the track list's descendant-bounds origin. It
                // spans the header presenter's width plus the track list's width, and takes the
                // header's height.
                var headerBounds = new Rect(childListBounds.X, childListBounds.Y, headerPresenter.ActualWidth + childListBounds.Width,
                                            headerPresenter.ActualHeight);

                Rect headerAreaInScrollViewer = item.TransformToAncestor(scrollViewer).TransformBounds(headerBounds);

                if (!headerAreaInScrollViewer.IsEmpty)
                {
                    // The scroll offsets are added so the rectangle follows the scrolled content
                    // rather than the visible viewport.
                    headerAreaInScrollViewer.X += scrollViewer.HorizontalOffset;
                    headerAreaInScrollViewer.Y += scrollViewer.GetVerticalOffSetInPixels();

                    Rect areaInScrollViewer = GetItemArea(headerAreaInScrollViewer);

                    bool isItemSelected = SelectionOverlapsItem(selectionArea, areaInScrollViewer);
                    bool isHeaderSelected = false;

                    if (isItemSelected)
                    {
                        var parent = item.GetChild<Grid>("AlbumItemGrid");
                        var headerPanel = parent.GetChildren<FrameworkElement>().First(e => Grid.GetColumn(e) == 0);
                        // The rectangle is narrowed to the width of the grid's column-0 panel, so
                        // only the album header column itself counts as a header hit.
                        var headerToChildBounds = new Rect(headerBounds.Size);
                        headerToChildBounds.Width = headerPanel.ActualWidth;

                        Rect headerSelectionArea = item.TransformToAncestor(scrollViewer).TransformBounds(headerToChildBounds);

                        if (!headerSelectionArea.IsEmpty)
                        {
                            headerSelectionArea.X += scrollViewer.HorizontalOffset;
                            headerSelectionArea.Y += scrollViewer.GetVerticalOffSetInPixels();

                            isHeaderSelected = SelectionOverlapsItem(selectionArea, headerSelectionArea);

                            // A plain click on an album header selects that album and ends the
                            // whole pass, so no other album or track is touched.
                            if (isHeaderSelected && IsSimpleClick(list, item, selectionArea, isInitialUpdate, updateMode))
                            {
                                return;
                            }
                        }
                    }

                    // The album's selection follows the header hit only. A band that crosses just
                    // the track area leaves the album unselected and falls through to the track
                    // loop.
                    UpdateItemSelection(item, updateMode, isHeaderSelected);

                    // Tracks are tested only when their album is not selected.
                    if (!item.IsSelected)
                    {
                        for (int i = 0; i < childListView.Items.Count; i++)
                        {
                            var listItem = (AlbumTracksListViewItem) childListView.ItemContainerGenerator.ContainerFromIndex(i);
                            Rect childItemBounds = VisualTreeHelper.GetDescendantBounds(listItem);

                            Rect childAreaInScrollViewer = listItem.TransformToAncestor(scrollViewer).TransformBounds(childItemBounds);

                            if (!childAreaInScrollViewer.IsEmpty)
                            {
                                childAreaInScrollViewer.X += scrollViewer.HorizontalOffset;
                                childAreaInScrollViewer.Y += scrollViewer.GetVerticalOffSetInPixels();
                                // Each track's hit area is widened to the full width of the track
                                // list, so a band over any part of the row selects it.
                                childAreaInScrollViewer.Width =
                                    childListView.ActualWidth;

                                bool isChildSelected = SelectionOverlapsItem(selectionArea, childAreaInScrollViewer);

                                if (isChildSelected && IsSimpleClick(list, listItem, selectionArea, isInitialUpdate, updateMode))
                                {
                                    return;
                                }

                                UpdateItemSelection(listItem, updateMode, isChildSelected);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a zero-size selection after the first update. In Replace mode it
        /// selects and focuses the item; in Shift mode it defers to IsSimpleShiftClick. Any other
        /// mode returns false.
        /// </summary>
        private bool IsSimpleClick(AlbumListView albumListBox, ListBoxItem item, Rect selectionArea, bool isInitialUpdate,
                                   RubberBandUpdateMode updateMode)
        {
            if (isInitialUpdate)
            {
                return false;
            }

            if (selectionArea.Width == 0
                && selectionArea.Height == 0)
            {
                if (updateMode == RubberBandUpdateMode.Replace)
                {
                    item.IsSelected = true;
                    item.Focus();
                    return true;
                }
                else if (IsSimpleShiftClick(albumListBox, item, selectionArea, updateMode))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsSimpleShiftClick(AlbumListView albumListBox, ListBoxItem item, Rect selectionArea,
                                        RubberBandUpdateMode updateMode)
        {
            if (updateMode == RubberBandUpdateMode.Shift && selectionArea.Width == 0
                && selectionArea.Height == 0)
            {
                // Only a track is passed to UpdateShiftSelect. A Shift-click on an album header
                // still returns true, so the pass stops without changing anything.
                if (item is AlbumTracksListViewItem)
                {
                    albumListBox.UpdateShiftSelect(item);
                }

                return true;
            }

            return false;
        }
    }
}
