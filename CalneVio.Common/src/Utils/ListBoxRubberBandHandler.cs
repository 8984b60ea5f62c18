/*
 * Updates ListBoxItem selection while a rubber-band rectangle is dragged. Each update walks the
 * realized, enabled item containers and measures their bounds relative to the ScrollViewer's
 * content origin. It passes those bounds through the caller's GetItemArea and counts an item as
 * hit when the overlap exceeds a third of its width and height. The new selection is then derived
 * from the hit result and the selection each item had when the drag first touched it. An initial
 * update clears those remembered states, which starts a new drag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalneVio.Common.Extensions;
using CalneVio.Common.Handlers;

namespace CalneVio.Common.Utils
{
  /// <summary>
  /// Implementation of the <see cref="RubberBandHandler"/> for <see cref="ListBox"/>es.
  /// This implementation inherits specifities of a <see cref="ListBox"/> for example it should be used for collections of <see cref="ListBoxItem"/>.
  /// </summary>
  public class ListBoxRubberBandHandler : RubberBandHandler
  {
    /// <summary>
    /// Holds each item's IsSelected value from the first time it is visited since the last initial
    /// update. Additive and Flip modes work relative to this value, not to the live state.
    /// </summary>
    private readonly IDictionary<ListBoxItem, bool> _initialSelectionStates = new Dictionary<ListBoxItem, bool>();

    public ListBoxRubberBandHandler(Func<ListBox> getListBox, Func<Rect, Rect> getItemArea)
    {
      this.GetItemArea = getItemArea;
      this.GetListBox = getListBox;
    }

    private Func<Rect, Rect> GetItemArea { get; set; }

    private Func<ListBox> GetListBox { get; set; }

    internal override void UpdateSelection(Rect selectionArea, RubberBandUpdateMode updateMode, bool isInitialUpdate)
    {
      var listBox = this.GetListBox();
      if (listBox == null)
      {
        return;
      }

      if (isInitialUpdate)
      {
        this._initialSelectionStates.Clear();
        listBox.Focus();
      }

      var scrollViewer = listBox.GetFirstChild<ScrollViewer>();

      foreach (var item in listBox.Items)
      {
        // Items without a generated container, such as virtualized ones, and disabled items are
        // never changed.
        var container = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item);
        if (container == null || container.IsEnabled == false)
        {
          continue;
        }

        var currentBackgroundBounds = VisualTreeHelper.GetDescendantBounds(container);
        var transformedCurrentBounds = container.TransformToAncestor(scrollViewer).TransformBounds(currentBackgroundBounds);

        if (transformedCurrentBounds.IsEmpty)
        {
          continue;
        }

        // Adding the scroll offsets converts the viewport-relative bounds to content coordinates,
        // so selectionArea must be expressed in the same space.
        transformedCurrentBounds.X += scrollViewer.HorizontalOffset;
        transformedCurrentBounds.Y += scrollViewer.GetVerticalOffSetInPixels();
        
        this.UpdateItemSelection(container, updateMode, this.SelectionOverlapsItem(selectionArea, this.GetItemArea(transformedCurrentBounds)));
      }
    }
    
    public void UpdateItemSelection(ListBoxItem item, RubberBandUpdateMode updateMode, bool selectionAreaContainsItem)
    {
      if (!this._initialSelectionStates.ContainsKey(item))
      {
        this._initialSelectionStates.Add(item, item.IsSelected);
      }

      // Additive: an item is selected if it is under the band or was already selected before the
      // drag.
      if (updateMode == RubberBandUpdateMode.Additive)
      {
        item.IsSelected = selectionAreaContainsItem || this._initialSelectionStates[item];
      }

      // Flip: items under the band get the inverse of their pre-drag state, and the rest return to
      // it.
      if (updateMode == RubberBandUpdateMode.Flip)
      {
        item.IsSelected = selectionAreaContainsItem ? !this._initialSelectionStates[item] : item.IsSelected = this._initialSelectionStates[item];
      }

        // Assigned modes ignore the earlier selection, so only hit items end up selected.
        if (updateMode == RubberBandUpdateMode.IntermediateAssigned || updateMode == RubberBandUpdateMode.Assigned)
      {
        item.IsSelected = selectionAreaContainsItem;
      }
    }

    private bool SelectionOverlapsItem(Rect selectedArea, Rect itemArea)
    {
      // The Rect is copied because Intersect changes the instance it is called on.
      var intersection = new Rect(selectedArea.TopLeft, selectedArea.Size);
      intersection.Intersect(itemArea);

      var itemMinXportion = itemArea.Width / 3;
      var itemMinYportion = itemArea.Height / 3;

      // Example: a 90x30 item needs an overlap wider than 30 and taller than 10, so a 40x10
      // overlap misses. When there is no overlap, Intersect gives Rect.Empty with
      // negative-infinite size, so the result is false.
      return intersection.Width > itemMinXportion && intersection.Height > itemMinYportion;
    }
 }
}
