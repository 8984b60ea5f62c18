/*
 * Lays out equally sized item containers in wrapping rows, scrolls vertically, and creates
 * containers only for rows at or near the viewport. Each measure pass updates extent and viewport,
 * takes the tile size from the first child, may remap the offset after a column-count change,
 * computes the visible and padded index ranges, recycles realized containers outside the padded
 * range, generates the visible ones, then removes leftover recycled children from the panel.
 * Arrange places each child by its item index at an absolute row and column. The panel is shifted
 * by a translate transform holding the negated scroll offset. Scrolling is reported to the
 * ScrollViewer through IScrollInfo, and each measure announces the realized range through
 * PanelScrolled or Command.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Controls
{
  public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
  {
    /// <summary>
    /// Fallback tile width and height, used by SetChildSize when the measured size is zero or
    /// infinite, including before any child exists.
    /// </summary>
    private const double DefaultSize = 200.0;
    /// <summary>
    /// Set as the panel's RenderTransform and given the negated offset by the Set*Offset methods,
    /// so children stay at absolute row positions and the transform scrolls them;
    /// GetFirstVisibleIndex reads its Y back as the scroll position.
    /// </summary>
    private readonly TranslateTransform _translateTransform = new TranslateTransform();

    #region Custom Event

    /// <summary>
    /// Registered in the static constructor with Direct routing, so only handlers on this panel
    /// receive it.
    /// </summary>
    public static RoutedEvent __panelScrolledEvent;

    public event RoutedEventHandler PanelScrolled
    {
      add { AddHandler(__panelScrolledEvent, value); }
      remove { RemoveHandler(__panelScrolledEvent, value); }
    }

    /// <summary>
    /// Reports the range just realized by measure; when Command is set it is executed with the args
    /// and the routed event is not raised.
    /// </summary>
    protected virtual void RaisePanelScrolled(NewItemsInViewEventArgs args)
    {
      args.RoutedEvent = VirtualizingWrapPanel.__panelScrolledEvent;
      if (Command == null && __panelScrolledEvent != null)
        RaiseEvent(args);
      else if (Command != null)
        Command.Execute(args);
    }

    /// <summary>
    /// RowGap is registered without a default, so it starts at 0.0 and rows touch unless it is set.
    /// </summary>
    static VirtualizingWrapPanel()
    {
      CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata());
      RowGapProperty = DependencyProperty.RegisterAttached("RowGap", typeof(double), typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata());
      CheckBoxNameProperty = DependencyProperty.Register("CheckBoxName", typeof(string), typeof(VirtualizingWrapPanel));
      __panelScrolledEvent = EventManager.RegisterRoutedEvent("PanelScrolled", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VirtualizingWrapPanel));
    }

    #endregion

    #region Dependency Properties

    public static readonly DependencyProperty CommandProperty;
    public static readonly DependencyProperty RowGapProperty;
    public static readonly DependencyProperty CheckBoxNameProperty;


    public double RowGap
    {
      get { return (double)GetValue(RowGapProperty); }
      set { SetValue(RowGapProperty, value); }
    }

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// Tile size taken from the first child's desired size in SetChildSize; every container is
    /// measured and arranged at this one size.
    /// </summary>
    private double ChildHeight { get; set; }
    /// <summary>
    /// Vertical pitch of a row used for all offset-to-row conversions, e.g. tile 200 plus RowGap 10
    /// gives 210.
    /// </summary>
    private double RowHeight => ChildHeight + RowGap;

    private double ChildWidth { get; set; }

    public string CheckBoxName
    {
      get { return (string)GetValue(CheckBoxNameProperty); }
      set { SetValue(CheckBoxNameProperty, value); }
    }

    #endregion

    #region Item Realizing

    //-------------------------------------------------
    // Items State.
    //-------------------------------------------------

    private IItemContainerGenerator _generator;
    /// <summary>
    /// Inclusive item range computed by CalculateControlIndices; measure realizes exactly this
    /// range.
    /// </summary>
    private int _firstVisibleIndex;
    private int _lastVisibleIndex;
    private int _viewableRows;
    private int _viewableColumns;
    /// <summary>
    /// Visible range padded by one row of columns on each side and clamped to the items; realized
    /// items outside it are recycled.
    /// </summary>
    private int _firstControlIndex;
    private int _lastControlIndex;
    /// <summary>
    /// Copies of the padded range that RecycleContainers tests against.
    /// </summary>
    private int _startPosition;
    private int _endPosition;
    public EventHandler NewItemsInView;
    /// <summary>
    /// Realized containers in generator order: item index, child index when inserted, and element.
    /// Built lazily by EnsureRealizedChildren from children already present.
    /// </summary>
    private List<RealizedElement> _realizedChildren;

    /// <summary>
    /// Builds the list once from existing children by looking up each child's content in the
    /// owner's Items; each child is cast to ContentControl, so other container types throw here.
    /// </summary>
    private void EnsureRealizedChildren()
    {
      if (_realizedChildren == null)
      {
        _realizedChildren = new List<RealizedElement>(Children.Count);
        ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
        for (int i = 0; i < Children.Count; i++)
        {
          int collectionIdx = itemsControl.Items.IndexOf(((ContentControl)Children[i]).Content);
          if (collectionIdx <= 0)
            throw new InvalidOperationException();
          _realizedChildren.Add(new RealizedElement(collectionIdx, i, Children[i]));
        }
      }
    }

    /// <summary>
    /// Maps a realized-list position to the element's current position in Children by scanning
    /// forward from the same index, since undisconnected children can only push it later; if not
    /// found, the input index is returned.
    /// </summary>
    private int ChildIndexFromRealizedIndex(int realizedChildIndex)
    {
      UIElementCollection internalChildren = Children;
      if (realizedChildIndex < _realizedChildren.Count)
      {
        UIElement element = _realizedChildren[realizedChildIndex].element;
        for (int i = realizedChildIndex; i < internalChildren.Count; i++)
        {
          if (internalChildren[i] == element)
          {
            return i;
          }
        }
      }
      return realizedChildIndex;
    }

    private void CalculateViewableDimensions()
    {
      // A partly fitting column does not count, but at least one column is kept, matching arrange,
      // when the viewport is narrower than one tile. Rows add one so a row cut at the top and one
      // at the bottom are both covered, e.g. 500 / 210 gives ceil 3, plus 1 is 4.
      _viewableColumns = Math.Max(1, (int)Math.Floor(_viewport.Width / ChildWidth));
      _viewableRows = (int)Math.Ceiling(_viewport.Height / RowHeight) + 1;
    }

    private int GetItemsCount()
    {
      var itemsControl = ItemsControl.GetItemsOwner(this);
      return itemsControl.Items.Count;
    }

    /// <summary>
    /// Turns the transform's scroll position into the first item of the top row: Y = -650,
    /// RowHeight 210, 4 columns gives floor(3.09) = 3 rows, so index 12. Also refreshes the
    /// viewable dimensions.
    /// </summary>
    private int GetFirstVisibleIndex()
    {
      var firstVisibleItemIndex = 0;

      var itemCount = GetItemsCount();

      if (itemCount > 0)
      {
        CalculateViewableDimensions();

        firstVisibleItemIndex = (int)Math.Floor(-_translateTransform.Y / RowHeight) * _viewableColumns;
      }

      return firstVisibleItemIndex;
    }

    /// <summary>
    /// Reads _firstVisibleIndex, so it must run after that field is updated, as
    /// CalculateControlIndices does. Covers _viewableRows full rows, e.g. 12 + 4*4 - 1 = 27, capped
    /// at the item count.
    /// </summary>
    private int GetLastVisibleIndex()
    {
      var itemCount = GetItemsCount();

      CalculateViewableDimensions();

      if (itemCount > 0)
      {
        if (_viewableRows == 0 || _viewableColumns == 0)
        {
          itemCount = 0;
        }
        else
        {
          itemCount = Math.Min(_firstVisibleIndex + (_viewableRows * _viewableColumns) - 1, itemCount);
        }
      }

      return itemCount;
    }

    /// <summary>
    /// Updates the visible range, then pads it by one row each way: with 4 columns and visible
    /// 12..27 the kept range is 8..31, clipped to 0 and to the last item.
    /// </summary>
    private void CalculateControlIndices()
    {
      _startPosition = _firstControlIndex;
      _endPosition = _lastControlIndex;

      int itemCount = GetItemsCount();

      _firstVisibleIndex = GetFirstVisibleIndex();
      _lastVisibleIndex = GetLastVisibleIndex();

      _firstControlIndex = _firstVisibleIndex - _viewableColumns;
      if (_firstControlIndex < 0)
        _firstControlIndex = 0;

      _lastControlIndex = _lastVisibleIndex + _viewableColumns;
      // A padded end past the last item is clamped to count - 1, and to 0 for an empty list.
      if (_lastControlIndex + 1 > itemCount)
      {
        _lastControlIndex = itemCount - 1;
        if (_lastControlIndex < 0)
          _lastControlIndex = 0;
      }

      _startPosition = _firstControlIndex;
      _endPosition = _lastControlIndex;
    }

    /// <summary>
    /// Walks the realized list, resolves each entry's current item index (using the stored index if
    /// the item still matches, else searching Items), and marks entries outside the padded range.
    /// Each run of consecutive marked entries is passed to the generator as one block and dropped
    /// from the list, relying on list positions matching the generator's realized positions; the
    /// generator must implement IRecyclingItemContainerGenerator or the cast throws. The children
    /// stay in the panel until DisconnectRecycledContainers.
    /// </summary>
    private void RecycleContainers()
    {
      if (Children.Count == 0)
        return;
      ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
      int startRecycleIdx = -1;
      int recycleCount = 0;
      for (int i = _realizedChildren.Count, j = 0; j < i; j++)
      {
        bool recycle = false;
        RealizedElement realizedElement = _realizedChildren[j];
        int firstIdx = -1;
        if (realizedElement.collectionIdx < itemsControl.Items.Count && itemsControl.Items[realizedElement.collectionIdx] == ((ContentControl)realizedElement.element).Content)
          firstIdx = realizedElement.collectionIdx;
        if (firstIdx == -1)
          firstIdx = itemsControl.Items.IndexOf(((ContentControl)realizedElement.element).Content);
        // Items no longer in the collection (index -1) are not recycled here.
        if (firstIdx >= 0)
          if (firstIdx < _startPosition || firstIdx > _endPosition)
            recycle = true;
        bool isChildIsAtExpectedIndex = false;
        if (realizedElement.panelIdx < Children.Count && Children[realizedElement.panelIdx] == realizedElement.element)
          isChildIsAtExpectedIndex = true;
        // An entry whose element has left Children is dropped without recycling, and both counters
        // step back so the following entry is not skipped.
        if (!isChildIsAtExpectedIndex)
        {
          if (!Children.Contains(_realizedChildren[j].element))
          {
            recycle = false;
            _realizedChildren.RemoveRange(j, 1);
            --j;
            --i;
          }
        }
        if (recycle)
        {
          if (startRecycleIdx == -1)
          {
            startRecycleIdx = j;
            recycleCount = 1;
          }
          else
            recycleCount++;
        }
        else if (recycleCount > 0)
        {
          GeneratorPosition iteratorPosition = new GeneratorPosition(startRecycleIdx, 0);
          ((IRecyclingItemContainerGenerator)_generator).Recycle(iteratorPosition, recycleCount);
          _realizedChildren.RemoveRange(startRecycleIdx, recycleCount);
          // Pulling i and j back by the block size makes the loop continue with the entry after
          // the current one.
          i -= recycleCount;
          j -= recycleCount;
          recycleCount = 0;
          startRecycleIdx = -1;
        }
      }
      // Flushes a marked run that reaches the end of the list.
      if (recycleCount > 0)
      {
        GeneratorPosition iteratorPosition = new GeneratorPosition(startRecycleIdx, 0);
        ((IRecyclingItemContainerGenerator)_generator).Recycle(iteratorPosition, recycleCount);
        _realizedChildren.RemoveRange(startRecycleIdx, recycleCount);
      }
    }

    /// <summary>
    /// Removes from Children every element not in the realized list, i.e. containers handed back
    /// for recycling and not reused. It walks both lists together, relying on them keeping the same
    /// relative order, and removes each unmatched run in one call, stepping idx back by the run
    /// length.
    /// </summary>
    private void DisconnectRecycledContainers()
    {
      int realizedIdx = 0;
      UIElement realChild;
      UIElement targetChild = _realizedChildren.Count > 0 ? _realizedChildren[0].element : null;
      UIElementCollection children = Children;
      int startRecycleIdx = -1;
      int recycleCount = 0;

      for (int idx = 0; idx < children.Count; idx++)
      {
        realChild = children[idx];
        if (realChild == targetChild)
        {
          if (recycleCount > 0)
          {
            // Recycle
            RemoveInternalChildRange(startRecycleIdx, recycleCount);
            idx -= recycleCount;
            recycleCount = 0;
            startRecycleIdx = -1;
          }
          realizedIdx++;
          if (realizedIdx < _realizedChildren.Count)
            targetChild = _realizedChildren[realizedIdx].element;
          else
            targetChild = null;
        }
        else
        {
          if (startRecycleIdx == -1)
            startRecycleIdx = idx;
          recycleCount++;
        }
      }
      if (recycleCount > 0)
        RemoveInternalChildRange(startRecycleIdx, recycleCount);
    }

    /// <summary>
    /// Puts the container right after the child holding realized entry childIndex - 1, so panel
    /// order follows item order, then records it in the realized list and prepares it. A recycled
    /// container already in that slot is left alone; one elsewhere in the panel is removed and
    /// reinserted.
    /// </summary>
    private void InsertContainer(int itemIdx, int childIndex, UIElement container, bool isRecycled)
    {
      int actualChildIndex = 0;
      UIElementCollection children = Children;
      if (childIndex > 0)
      {
        actualChildIndex = ChildIndexFromRealizedIndex(childIndex - 1);
        ++actualChildIndex;
      }

      bool containerFound = isRecycled && actualChildIndex < children.Count && children[actualChildIndex] == container;

      if (!containerFound)
      {
        if (actualChildIndex < children.Count)
        {
          int insertIdx = actualChildIndex;
          if (isRecycled && VisualTreeHelper.GetParent(container) != null)
          {
            int idx = children.IndexOf(container);
            RemoveInternalChildRange(idx, 1);
            // Removing an earlier child shifts the target slot down by one.
            if (idx < insertIdx)
              --insertIdx;
            InsertInternalChild(insertIdx, container);
          }
          else
          {
            InsertInternalChild(insertIdx, container);
          }
        }
        else
        {
          // Past the end of Children the container is appended instead of inserted.
          if (isRecycled && VisualTreeHelper.GetParent(container) != null)
          {
            int idx = children.IndexOf(container);
            RemoveInternalChildRange(idx, 1);
            AddInternalChild(container);
          }
          else
          {
            AddInternalChild(container);
          }
        }
      }
      _realizedChildren.Insert(childIndex, new RealizedElement(itemIdx, childIndex, container));
      _generator.PrepareItemContainer(container);
    }

    /// <summary>
    /// Snapshot of one realized container; panelIdx is only a hint and is checked against Children
    /// before use.
    /// </summary>
    private struct RealizedElement
    {
      public readonly int collectionIdx;
      public readonly int panelIdx;
      public readonly UIElement element;

      public RealizedElement(int cix, int pix, UIElement e)
      {
        element = e;
        panelIdx = pix;
        collectionIdx = cix;
      }
    }

    #endregion

    /// <summary>
    /// SizeChanged is used to find the ScrollViewer's line buttons; OnSizeChanged unhooks itself
    /// once both are found.
    /// </summary>
    public VirtualizingWrapPanel()
    {
      RenderTransform = _translateTransform;
      SizeChanged += OnSizeChanged;
    }

    #region Keyboard Navigation

    /// <summary>
    /// Scrolls only when the item one row above or below the focused one lies outside the visible
    /// range; e.g. 5 per row, focused 12, Up targets 7 and scrolls if 7 is before the first visible
    /// index.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      int firstVisible;
      int lastVisible;
      int focusedItemIndex;

      switch (e.Key)
      {
        case Key.Up:
          //get items visible in view
          GetVisibleRange(out firstVisible, out lastVisible);
          // what index is focused
          focusedItemIndex = GetIndexForFocusedItem();
          if (focusedItemIndex > -1)
          {
            //calculate what focus index will be... (one row above)
            var itemsPerRow = CalculateChildrenPerRow(_extent);
            // Up stops at item 0; Down below stops at the last item.
            var newFocusItemIndex = Math.Max(focusedItemIndex - itemsPerRow, 0);
            //if this is outside view, change scroll
            if (newFocusItemIndex < firstVisible)
              ScrollToSelectedItem(newFocusItemIndex);
          }
          break;
        case Key.Down:
          //get items visible in view
          GetVisibleRange(out firstVisible, out lastVisible);
          // what index is focused
          focusedItemIndex = GetIndexForFocusedItem();
          if (focusedItemIndex > -1)
          {
            focusedItemIndex = GetIndexForFocusedItem();
            //calculate what focus index will be...(one row below)
            var itemsPerRow = CalculateChildrenPerRow(_extent);
            var newFocusItemIndex = Math.Min(focusedItemIndex + itemsPerRow, GetItemCount() - 1);
            //if this is outside view, change scroll
            if (newFocusItemIndex > lastVisible)
              ScrollToSelectedItem(newFocusItemIndex);
          }
          break;
      }

      base.OnKeyUp(e);
    }

    /// <summary>
    /// Returns the generator index of the item whose container reports IsFocused, or -1 when none
    /// does.
    /// </summary>
    private int GetIndexForFocusedItem()
    {
      int firstVisible;
      int lastVisible;
      GetVisibleRange(out firstVisible, out lastVisible);
      var focusedItem = GetFocusedItem();
      if (focusedItem != null)
      {
        ItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
        return generator.IndexFromContainer(generator.ContainerFromItem(focusedItem));
      }
      return -1;
    }

    /// <summary>
    /// ContainerFromItem yields null for unrealized items, so only realized containers can match.
    /// </summary>
    private object GetFocusedItem()
    {
      var itemsControl = ItemsControl.GetItemsOwner(this);
      return (from object item in itemsControl.Items
              let frameworkElement = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this).ContainerFromItem(item) as FrameworkElement
              where frameworkElement != null && frameworkElement.IsFocused
              select item).FirstOrDefault();
    }

    /// <summary>
    /// A row above the viewport is aligned to the top; a row past the last visible index, or whose
    /// bottom passes the viewport bottom, is moved toward the bottom.
    /// </summary>
    private void ScrollToSelectedItem(int selectedIndex)
    {
      var childrenPerRow = CalculateChildrenPerRow(_extent);

      var selectedRow = selectedIndex / childrenPerRow;

      var firstVisibleIndex = 0;
      var lastVisibleIndex = 0;
      GetVisibleRange(out firstVisibleIndex, out lastVisibleIndex);

      var rowPos = selectedRow * RowHeight;
      var childBottom = rowPos + RowHeight;
      var viewableBottom = _offset.Y + _viewport.Height;
      var rowIsInView = childBottom < viewableBottom;

      if (rowPos < _offset.Y)
        SetVerticalOffset(rowPos);

      if (selectedIndex > lastVisibleIndex || !rowIsInView)
      {
        //this child is at the bottom of the view. Modify the row position so that the child is 
        //flush at the bottom of the view.        
        var frac = MaxRowsInViewExact - (int) MaxRowsInViewExact;
        var fracInv = 1 - frac;
        // With viewport 500, RowHeight 210, ChildHeight 200: exact rows 2.38, frac 0.38, no-crop
        // rows 2, so row 5 at 1050 becomes 1050 - 400 + 0.62*200, about 774.
        rowPos = rowPos - ChildHeight*MaxRowsInViewNoCrop + (fracInv*ChildHeight);
        SetVerticalOffset(rowPos);
      }
    }

    /// <summary>
    /// Retries on each size change until both line buttons are found, then unhooks so their Click
    /// handlers are attached only once.
    /// </summary>
    private void OnSizeChanged(object sender, EventArgs e)
    {
      if (_scrollViewer != null)
        if (_scrollDownButton == null || _scrollUpButton == null)
        {
          GetScrollViewerButtons(_scrollViewer);
          if (_scrollDownButton != null && _scrollUpButton != null)
            SizeChanged -= OnSizeChanged;
        }
    }

    /// <summary>
    /// Depth-first search for RepeatButtons whose routed command is named LineUp or LineDown,
    /// hooking their Click to scroll one tile height; a button's own children are not searched.
    /// </summary>
    private void GetScrollViewerButtons(DependencyObject parent)
    {
      int count = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        var button = child as RepeatButton;
        if (button == null)
        {
          GetScrollViewerButtons(child);
          continue;
        }

        switch (((RoutedCommand)button.Command).Name)
        {
          case "LineUp":
            _scrollUpButton = button;
            _scrollUpButton.Click += OnScrollLineUp;
            break;
          case "LineDown":
            _scrollDownButton = button;
            _scrollDownButton.Click += OnScrollLineDown;
            break;
        }
      }
    }

    /// <summary>
    /// Steps by ChildHeight, which excludes RowGap.
    /// </summary>
    private void OnScrollLineDown(object sender, RoutedEventArgs e)
    {
      SetVerticalOffset(VerticalOffset + ChildHeight);
    }

    private void OnScrollLineUp(object sender, RoutedEventArgs e)
    {
      SetVerticalOffset(VerticalOffset - ChildHeight);
    }

    /// <summary>
    /// Items in every row touching the viewport, partial rows included: viewport 500, RowHeight 210
    /// gives ceil(2.38) = 3 rows, times 4 columns = 12.
    /// </summary>
    private int MaxChildrenInView(int childrenPerRow)
    {
      return MaxRowsInViewTotal * childrenPerRow;
    }

    /// <summary>
    /// Exact, Total and NoCrop are the viewport height in rows unrounded, rounded up and rounded
    /// down, e.g. 2.38, 3 and 2.
    /// </summary>
    private double MaxRowsInViewExact => _viewport.Height / RowHeight;
    private int MaxRowsInViewTotal => (int)Math.Ceiling(MaxRowsInViewExact);
    private int MaxRowsInViewNoCrop => (int)Math.Floor(MaxRowsInViewExact);

    private int GetLastRowIndex(Size extent)
    {
      return GetRowIndexForChild(GetItemCount() - 1, CalculateChildrenPerRow(extent));
    }

    /// <summary>
    /// True when lastVisible sits on the same row as the final item.
    /// </summary>
    private bool IsLastRowInView(int lastVisible, int childrenPerRow, Size extent)
    {
      var row = GetRowIndexForChild(lastVisible, childrenPerRow);
      return row == GetLastRowIndex(extent);
    }

    private int GetRowIndexForChild(int childIndex, int childrenPerRow)
    {
      return (int)Math.Floor((double)childIndex / childrenPerRow);
    }

    /// <summary>
    /// Keeps the same first item in view when a viewport change alters the column count, starting
    /// from the index kept by an earlier resize if one is set. If the rows from that item would
    /// reach the last row, the offset is pinned to the bottom; otherwise it goes to the top of that
    /// item's new row, e.g. item 12 at 3 columns is row 4, offset 4 * 210 = 840.
    /// </summary>
    private void UpdateOffsetOnWindowResize(Size oldExtent, Size oldViewport, int firstVisibleIndexOld, int lastVisibleIndexOld)
    {
      if (_viewport == oldViewport)
        return;

      firstVisibleIndexOld = _firstVisibleIndexPreferred > -1 ? _firstVisibleIndexPreferred : firstVisibleIndexOld;
      double resetOffset;

      var oldChildrenPerRow = CalculateChildrenPerRow(oldExtent);
      var newChildrenPerRow = CalculateChildrenPerRow(_extent);

      // An unchanged column count keeps every row at the same offset, so nothing moves.
      if (newChildrenPerRow == oldChildrenPerRow)
        return;

      var itemCount = GetItemCount();
      //first ensure that we would be occylating..
      var maxChildrenInNewView = MaxChildrenInView(newChildrenPerRow);
      var lastInView = firstVisibleIndexOld + maxChildrenInNewView - 1;
      lastInView = lastInView < itemCount ? lastInView : itemCount - 1;
      if (IsLastRowInView(lastInView, newChildrenPerRow, _extent))
      {
        resetOffset = _extent.Height - _viewport.Height;
      }
      else
      {
        var resetRow = GetRowIndexForChild(firstVisibleIndexOld, newChildrenPerRow);
        resetOffset = resetRow * RowHeight;
      }

      SetVerticalOffsetOnWindowResize(resetOffset, firstVisibleIndexOld);
    }

    /// <summary>
    /// SetVerticalOffset clears the preferred index, so it is restored afterwards: the earlier one
    /// if preferCurrentValue and one was set, else the given index.
    /// </summary>
    private void SetVerticalOffsetOnWindowResize(double offset, int preferredFirstChildIndex, bool preferCurrentValue)
    {
      var oldFirstPos = _firstVisibleIndexPreferred;
      SetVerticalOffset(offset);
      if (preferCurrentValue && oldFirstPos > -1)
      {
        _firstVisibleIndexPreferred = oldFirstPos;
      }
      else
      {
        _firstVisibleIndexPreferred = preferredFirstChildIndex;
      }
    }

    private void SetVerticalOffsetOnWindowResize(double offset, int preferredFirstChildIndex)
    {
      SetVerticalOffsetOnWindowResize(offset, preferredFirstChildIndex, false);
    }

    #endregion

    #region Item Measurement and Arrangement

    protected override Size MeasureOverride(Size availableSize)
    {
      // The panel returns the space it is given, so it needs finite bounds; in design mode the
      // previous DesiredSize is returned instead of throwing.
      if (double.IsInfinity(availableSize.Height) || double.IsNegativeInfinity(availableSize.Height) ||
        double.IsInfinity(availableSize.Width) || double.IsNegativeInfinity(availableSize.Width))
      {
        if (DesignerPropertiesExtensions.IsDesignMode)
        {
          return DesiredSize;
        }
        throw new InvalidOperationException("Infinite height or width detected");
      }
      UIElementCollection internalChildren = InternalChildren;
      _generator = ItemContainerGenerator;
      // Captured before UpdateScrollInfo replaces them, so the resize step can compare column
      // counts.
      Size oldExtent = _extent;
      Size oldViewport = _viewport;

      UpdateScrollInfo(availableSize);

      SetChildSize(availableSize);

      UpdateOffsetOnWindowResize(oldExtent, oldViewport, _firstVisibleIndex, _lastVisibleIndex);

      // Recycling runs before generation so containers outside the padded range are back with the
      // generator and GenerateNext can reuse them.
      EnsureRealizedChildren();
      CalculateControlIndices();
      RecycleContainers();

      internalChildren = InternalChildren;
      _generator = ItemContainerGenerator;

      GeneratorPosition startPos = _generator.GeneratorPositionFromIndex(_firstVisibleIndex);
      // Offset 0 means the first visible item already has a container at realized position Index;
      // otherwise the new container goes after realized item Index.
      int childIndex = startPos.Offset == 0 ? startPos.Index : startPos.Index + 1;

      RealizeItemsInView(_firstVisibleIndex, startPos, _lastVisibleIndex, childIndex, availableSize);
      // Drops children recycled above that RealizeItemsInView did not reuse.
      DisconnectRecycledContainers();

      // Returns the whole available size; scrolling size is reported separately through
      // IScrollInfo.
      return availableSize;
    }

    /// <summary>
    /// Generates containers for the inclusive range; childIndex advances with i, so each container
    /// lands at the realized-list slot matching its item order. New containers are inserted and
    /// measured; a reused one not already at its slot is reinserted as recycled; one already in
    /// place is left as is. The range is then reported through RaisePanelScrolled each time this
    /// runs.
    /// </summary>
    private void RealizeItemsInView(int firstVisibleItemIndex, GeneratorPosition startPos,
      int lastVisibleItemIndex, int childIndex, Size availableSize)
    {
      var newlyRealized = false;
      UIElement child = null;
      using (_generator.StartAt(startPos, GeneratorDirection.Forward, true))
      {
        var countOfRecycledChildren = 0L;
        for (var i = firstVisibleItemIndex; i <= lastVisibleItemIndex; ++i, ++childIndex)
        {
          child = _generator.GenerateNext(out newlyRealized) as UIElement;
          if (child == null)
            continue;

          if (newlyRealized)
          {
            InsertContainer(i, childIndex, child, false);
            // The first container ever created sets the tile size, since before it only the
            // default was available.
            if (InternalChildren.Count == 1)
              SetChildSize(availableSize);
            child.Measure(GetChildSize());
          }
          else if (childIndex >= _realizedChildren.Count || _realizedChildren[childIndex].element != child)
          {
            InsertContainer(i, childIndex, child, true);
            countOfRecycledChildren++;
            child.Measure(GetChildSize());
          }
        }
        var newItemsInViewEventArgs = new NewItemsInViewEventArgs(firstVisibleItemIndex, lastVisibleItemIndex);
        RaisePanelScrolled(newItemsInViewEventArgs);
      }
    }

    /// <summary>
    /// Places each child at the row and column of its item index, found through its generator
    /// position, with y at the absolute row position. Spare width is split per column: width 900,
    /// tile 200, 4 columns gives (900 - 800) / 4 = 25, so x = column * 225.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
      IItemContainerGenerator generator = ItemContainerGenerator; // Must use the current ItemContainerGenerator

      UpdateScrollInfo(finalSize);

      int childrenPerRow = CalculateChildrenPerRow(finalSize);

      double cellWidthWithSpace = childrenPerRow > 0
        ? ((finalSize.Width - (ChildWidth * childrenPerRow)) / childrenPerRow)
        : 0;      

      var childRect = new Rect { Height = ChildHeight, Width = ChildWidth };

      var pos = new GeneratorPosition { Offset = 0 };
      for (int i = 0; i < Children.Count; i++)
      {
        UIElement child = this.Children[i];
        pos.Index = i;
        int itemIndex = generator.IndexFromGeneratorPosition(pos);
        int row = itemIndex / childrenPerRow;
        int column = itemIndex % childrenPerRow;

        child.Focusable = true;
        childRect.X = column * (ChildWidth + cellWidthWithSpace);
        childRect.Y = row * RowHeight;

        child.Arrange(childRect);
      }

      return finalSize;
    }

    /// <summary>
    /// Removed, replaced or moved items lose their UI at the generator position given; Reset only
    /// scrolls to the top, which also triggers a new measure.
    /// </summary>
    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Remove:
        case NotifyCollectionChangedAction.Replace:
        case NotifyCollectionChangedAction.Move:
          RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
          break;
        case NotifyCollectionChangedAction.Reset:
          SetVerticalOffset(0);
          break;
      }
    }

    /// <summary>
    /// Width is columns times tile width; height is rows times RowHeight, e.g. 50 items at 4 per
    /// row: ceil(12.5) = 13 rows, 13 * 210 = 2730.
    /// </summary>
    private Size CalculateExtent(Size availableSize, int itemCount)
    {
      var childrenPerRow = CalculateChildrenPerRow(availableSize);

      return new Size(childrenPerRow * ChildWidth, childrenPerRow > 0
        ? RowHeight * Math.Ceiling((double)itemCount / childrenPerRow)
        : 0);
    }

    /// <summary>
    /// Computes visible items from _offset and the extent's column count: offset 840, RowHeight
    /// 210, viewport 500, 4 per row gives first 16 and last ceil(6.38) * 4 - 1 = 27.
    /// </summary>
    private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
    {
      int childrenPerRow = CalculateChildrenPerRow(_extent);

      firstVisibleItemIndex = (int)Math.Floor(_offset.Y / RowHeight) * childrenPerRow;
      lastVisibleItemIndex = (int)(Math.Ceiling((_offset.Y + _viewport.Height) / RowHeight) * childrenPerRow) - 1;

      int count = GetItemCount();
      if (lastVisibleItemIndex >= count)
      {
        lastVisibleItemIndex = count - 1;
        if (lastVisibleItemIndex > 0)
        {
          // Near the end the first index is counted back from the last item: 50 items, 4 per row
          // leave 2 empty slots, 12 - 2 = 10 in view, so first = 49 - 10 + 1 = 40.
          int childrenOnLastRow = count % childrenPerRow;
          int emptySpace = childrenPerRow - childrenOnLastRow;
          int actualMaxInView = MaxChildrenInView(childrenPerRow) - emptySpace;
          firstVisibleItemIndex = lastVisibleItemIndex - actualMaxInView + 1;
          firstVisibleItemIndex = firstVisibleItemIndex > -1 ? firstVisibleItemIndex : 0;
        }
      }
    }

    private int GetItemCount()
    {
      var itemsControl = ItemsControl.GetItemsOwner(this);
      if (!itemsControl.HasItems)
        return 0;
      return itemsControl.Items.Count;
    }

    private Size GetChildSize()
    {
      return new Size(ChildWidth, ChildHeight);
    }

    /// <summary>
    /// Measures the first child with the whole available size and uses its desired size as the tile
    /// size for all items; with no children the previous size stays.
    /// </summary>
    private void SetChildSize(Size availableSize)
    {
      if (InternalChildren.Count > 0)
      {
        InternalChildren[0].Measure(availableSize);
        Size oldSize = InternalChildren[0].DesiredSize;
        ChildHeight = oldSize.Height;
        ChildWidth = oldSize.Width;
      }
      //check it's not infinite or equal to 0.0
      if (ChildHeight == 0 || double.IsInfinity(ChildHeight))
        ChildHeight = DefaultSize;
      //check it's not infinite or equal to 0.0
      if (ChildWidth == 0 || double.IsInfinity(ChildWidth))
        ChildWidth = DefaultSize;
    }

    /// <summary>
    /// Whole tiles across the width, at least 1: 900 / 200 gives 4. An infinite width puts every
    /// current child in one row.
    /// </summary>
    private int CalculateChildrenPerRow(Size availableSize)
    {
      int childrenPerRow;
      if (availableSize.Width == double.PositiveInfinity)
        childrenPerRow = Children.Count;
      else
        childrenPerRow = Math.Max(1, (int)Math.Floor(availableSize.Width / ChildWidth));

      return childrenPerRow;
    }

    /// <summary>
    /// Stores the new extent and viewport, invalidating the ScrollViewer only when one changed so
    /// it re-reads the IScrollInfo values.
    /// </summary>
    void UpdateScrollInfo(Size availableSize)
    {
      Size extent = CalculateExtent(availableSize, GetItemCount());

      if (extent != _extent)
      {
        _extent = extent;
        if (_scrollViewer != null)
          _scrollViewer.InvalidateScrollInfo();
      }

      if (availableSize != _viewport)
      {
        _viewport = availableSize;

        if (_scrollViewer != null)
          _scrollViewer.InvalidateScrollInfo();
      }
    }
    #endregion

    #region IScrollInfo Members

    private Size _extent = new Size(0, 0);
    /// <summary>
    /// Scroll position; only Y drives which items are realized, while X only moves the transform.
    /// </summary>
    private Point _offset;
    private Size _viewport = new Size(0, 0);
    /// <summary>
    /// Item to keep first across resizes, or -1 for none; SetVerticalOffset sets it to -1.
    /// </summary>
    int _firstVisibleIndexPreferred;

    private ScrollViewer _scrollViewer;
    bool _canScrollHorizontally;
    bool _canScrollVertically;
    RepeatButton _scrollUpButton;
    RepeatButton _scrollDownButton;

    /// <summary>
    /// KeyUp is hooked only when the new owner is non-null.
    /// </summary>
    public ScrollViewer ScrollOwner
    {
      get { return _scrollViewer; }
      // Moves the KeyUp handler from the old owner to the new one.
      set
      {
        if (_scrollViewer != null)
          _scrollViewer.KeyUp -= OnKeyUp;

        _scrollViewer = value;

        if (_scrollViewer != null)
          _scrollViewer.KeyUp += OnKeyUp;
      }
    }

    public bool CanHorizontallyScroll
    {
      get { return _canScrollHorizontally; }
      set { _canScrollHorizontally = value; }
    }

    public bool CanVerticallyScroll
    {
      get { return _canScrollVertically; }
      set { _canScrollVertically = value; }
    }

    public double HorizontalOffset
    {
      get { return _offset.X; }
    }

    public double VerticalOffset
    {
      get { return _offset.Y; }
    }

    public double ExtentHeight
    {
      get { return _extent.Height; }
    }

    public double ExtentWidth
    {
      get { return _extent.Width; }
    }

    public double ViewportHeight
    {
      get { return _viewport.Height; }
    }

    public double ViewportWidth
    {
      get { return _viewport.Width; }
    }

    public void LineUp()
    {
    }

    public void LineDown()
    {
    }

    /// <summary>
    /// Pages move by one viewport height, clamped by SetVerticalOffset.
    /// </summary>
    public void PageUp()
    {
      SetVerticalOffset(VerticalOffset - _viewport.Height);
    }

    public void PageDown()
    {
      SetVerticalOffset(VerticalOffset + _viewport.Height);
    }

    /// <summary>
    /// Each wheel step moves one tile height.
    /// </summary>
    public void MouseWheelUp()
    {
      SetVerticalOffset(VerticalOffset - ChildHeight);
    }

    public void MouseWheelDown()
    {
      SetVerticalOffset(VerticalOffset + ChildHeight);
    }

    /// <summary>
    /// Horizontal line steps are a fixed 10 units.
    /// </summary>
    public void LineLeft()
    {
      SetHorizontalOffset(HorizontalOffset - 10);
    }

    public void LineRight()
    {
      SetHorizontalOffset(HorizontalOffset + 10);
    }

    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
      return new Rect();
    }

    public void MouseWheelLeft()
    {
      throw new InvalidOperationException();
    }

    public void MouseWheelRight()
    {
      throw new InvalidOperationException();
    }

    public void PageLeft()
    {
      throw new InvalidOperationException();
    }

    public void PageRight()
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Clamps into 0..extent width - viewport width, and to 0 when the content fits, e.g. extent
    /// 800 in viewport 900 gives 0.
    /// </summary>
    public void SetHorizontalOffset(double offset)
    {
      if (offset < 0 || _viewport.Width >= _extent.Width)
      {
        offset = 0;
      }
      else
      {
        if (offset + _viewport.Width >= _extent.Width)
        {
          offset = _extent.Width - _viewport.Width;
        }
      }

      _offset.X = offset;

      if (_scrollViewer != null)
        _scrollViewer.InvalidateScrollInfo();

      _translateTransform.X = -offset;

      // Force us to realize the correct children
      InvalidateMeasure();
    }

    /// <summary>
    /// Clamps into 0..extent height - viewport height, and to 0 when all rows fit: extent 2730,
    /// viewport 500, request 2500 becomes 2230.
    /// </summary>
    public void SetVerticalOffset(double offset)
    {
      _firstVisibleIndexPreferred = -1;
      if (offset < 0 || _viewport.Height >= _extent.Height)
      {
        offset = 0;
      }
      else
      {
        if (offset + _viewport.Height >= _extent.Height)
        {
          offset = _extent.Height - _viewport.Height;
        }
      }

      _offset.Y = offset;

      if (_scrollViewer != null)
        _scrollViewer.InvalidateScrollInfo();

      // Children keep their absolute arranged positions; only the transform moves them.
      _translateTransform.Y = -offset;

      // Force us to realize the correct children
      InvalidateMeasure();
    }

    /// <summary>
    /// Detaches the handlers added to the line buttons and the scroll owner.
    /// </summary>
    public void Dispose(bool isDisposing)
    {
      if (isDisposing)
      {
        _scrollDownButton.Click -= OnScrollLineDown;
        _scrollUpButton.Click -= OnScrollLineUp;
        _scrollViewer.KeyUp -= OnKeyUp;
      }
    }

    #endregion
  }
}
