namespace CalneVio.Media.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A collapsible grid that will collapse/uncollapse each added attached column.
    /// </summary>
    public class CollapsibleGridPanel : Grid
    {
        /// <summary>
        /// Keyed by the ColumnDefinition object rather than by position, so a column keeps its
        /// cache entry while it is removed from ColumnDefinitions and can be found again to
        /// reinsert.
        /// </summary>
        private readonly Dictionary<ColumnDefinition, ColumnDefinitionCache> _columns;

        /// <summary>
        /// Children of a collapsed column that were not visible when it collapsed. They are
        /// kept hidden but are moved back to the column when it is uncollapsed.
        /// </summary>
        private readonly Dictionary<ColumnDefinition, List<UIElement>> _hiddenColumnChildren =
            new Dictionary<ColumnDefinition, List<UIElement>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CollapsibleGridPanel" /> class.
        /// </summary>
        public CollapsibleGridPanel()
        {
            _columns = new Dictionary<ColumnDefinition, ColumnDefinitionCache>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the collapsed column's width should be 
        /// reset upon uncollapse.
        /// </summary>
        /// <remarks>
        /// When this is true, a collapsed column's width will be reset back to whatever it was
        /// when the panel was initialized. This could happen when a column with * width is collapsed
        /// and a column with a fixated width (e.g. 100) is resized during the either the * column
        /// or the fixated column is collapsed. Leaving this flag off, will lead to the active columns
        /// not show, as its dimensions will exceed the total width of the panel.
        /// Use of this flag is ultimately about user expectation: If a user collapses a column
        /// then uncollapses it and its size has changed, is that what the user would expect
        /// to see? Answer for the media app is yes.
        /// </remarks>
        public bool ResetColumnSizeAfterCollapse
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes the indexes and other state after the panel is loaded.
        /// </summary>
        /// <param name="e">The router event.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The column set is captured once, at initialization. Columns added to
            // ColumnDefinitions afterwards get no cache entry and cannot be collapsed by index.
            InitializeCollapsedColumnSet();
        }

        /// <summary>
        /// Fired whenever the size of the panel is changed.  Used for dynamically
        /// expanding/uncollapsing and collapsing the collapsible grid columns.
        /// </summary>
        /// <param name="sizeInfo">The prev and new size of the panel.</param>
        /// <remarks>
        /// We only want to adjust column widths when the panel width is different.
        /// However, we want to fill the panel with any width left over from automatic
        /// column size removal or automatic addition - namely expand all the stars
        /// that are out of sync.  This method doesn't do any caching by design, as when
        /// this method is called, one of the columns will be uncollapsed.  We don't
        /// want to deal with state/cache issues when implicit or explicit changes
        /// are not done against the grid.  Ideally, this method will run when an
        /// explicit change to a child user control - say when the output device
        /// is changed from AirPlay to some other output device.
        /// </remarks>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (!sizeInfo.WidthChanged)
            {
                return;
            }
            // Runs only on the first layout (previous width 0) or when the panel shrinks. Each
            // star column's weight is replaced by its current pixel width, so later star sharing
            // starts from what is on screen.
            if (sizeInfo.PreviousSize.Width == 0 || sizeInfo.NewSize.Width < sizeInfo.PreviousSize.Width)
            {
                var starColumns = ColumnDefinitions.Where(
                    c => c.Width.GridUnitType == GridUnitType.Star && c.Width.Value != c.ActualWidth);
                foreach (var starColumn in starColumns)
                {
                    // Example: a 1* column laid out at 240 pixels becomes 240*. Its proportion
                    // among the other star columns stays the same as what is displayed.
                    starColumn.Width = new GridLength(starColumn.ActualWidth, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Checks for changes to this.ColumnDefinitions and updates
        /// _columns as appropriate.
        /// </summary>
        private void InitializeCollapsedColumnSet()
        {
            foreach (ColumnDefinition column in ColumnDefinitions)
            {
                if (!_columns.ContainsKey(column))
                {
                    _columns[column] = new ColumnDefinitionCache();
                }

                // DefaultColumnIndex is only set when it is still negative, so a column's position
                // from the first pass is kept if this runs again while the column is collapsed.
                if (_columns[column].DefaultColumnIndex < 0)
                {
                    _columns[column].DefaultColumnIndex = ColumnDefinitions.IndexOf(column);
                }
            }
        }

        /// <summary>
        /// Collapse a column by index.
        /// </summary>
        /// <param name="idealColumnIndex">The ideal column to collapse.</param>
        /// <remarks>
        /// The ideal column index is independent of what appears in
        /// the column definitions.
        /// </remarks>
        public void CollapseColumnByIndex(int idealColumnIndex)
        {
            // get the column definition
            var columnDefinition = GetColumnDefinition(idealColumnIndex);

            // column not mapped
            if (columnDefinition == null)
            {
                return;
            }

            // column already collapsed, can't collapse again
            if (_columns[columnDefinition].IsCollapsed)
            {
                return;
            }

            InternalCollapse(columnDefinition);
        }

        /// <summary>
        /// Collapses the given column definition from the panel.
        /// </summary>
        /// <param name="columnDefinition">The column to collapse.</param>
        private void InternalCollapse(ColumnDefinition columnDefinition)
        {
            // get the index of the column
            var columnToHideIndex = ColumnDefinitions.IndexOf(columnDefinition);

            // clear the collection of collapsed children
            _columns[columnDefinition].Children.Clear();
            _hiddenColumnChildren[columnDefinition] = new List<UIElement>();

            // Children are hidden and shifted while the column is still present. Later columns
            // slide down one position to fill the gap.
            HideOrShiftChildren(columnDefinition, columnToHideIndex);

            RemoveColumnDefinition(columnDefinition);

            ResetColumnSizes();
        }

        /// <summary>
        /// Shifts and/or hides panel children id appropriate.
        /// </summary>
        /// <param name="columnDefinition">The column to collapse.</param>
        /// <param name="columnIndex">The index of the column in the panel columns.</param>
        private void HideOrShiftChildren(ColumnDefinition columnDefinition, int columnIndex)
        {
            // This works under the presumption that a UIElement can only belong to
            // a single panel at a time.
            int columnPosition;
            foreach (UIElement child in Children)
            {
                // if it is visible and within the bounds, add it to collapsed and toggle visibility
                columnPosition = Grid.GetColumn(child);
                // Only children that are visible now are recorded. A child that was already
                // collapsed stays out of the list, so uncollapsing does not show it.
                if (columnPosition == columnIndex && child.Visibility == Visibility.Visible)
                {
                    ToggleVisibility(child);
                    _columns[columnDefinition].Children.Add(child);
                }
                // A child hidden with a column that is still collapsed stays with that column.
                else if (columnPosition == columnIndex && !_columns.Values.Any(c => c.Children.Contains(child)) &&
                    !_hiddenColumnChildren.Values.Any(l => l.Contains(child)))
                {
                    _hiddenColumnChildren[columnDefinition].Add(child);
                }

                // If it is after the bounds, move its column index down by one
                if (columnPosition > columnIndex)
                {
                    // Example: with column 1 collapsed, a child in column 3 moves to column 2 and
                    // stays lined up with its own column definition.
                    Grid.SetColumn(child, columnPosition - 1);
                }
            }
        }

        /// <summary>
        /// Uncollapse a column by index.
        /// </summary>
        /// <param name="idealColumnIndex">The ideal column to uncollapse.</param>
        /// <remarks>
        /// The ideal column index is independent of what appears in
        /// the column definitions.
        /// </remarks>
        public void UncollapseColumnByIndex(int idealColumnIndex)
        {
            // get the column
            var columnDefinition = GetColumnDefinition(idealColumnIndex);

            // column not mapped
            if (columnDefinition == null)
            {
                return;
            }

            // column not collapsed, can't uncollapse again
            if (!_columns[columnDefinition].IsCollapsed)
            {
                return;
            }

            InternalUncollapse(columnDefinition);
        }

        /// <summary>
        /// Uncollapses the given column definition in the panel.
        /// </summary>
        /// <param name="columnDefinition">The column to insert to.</param>
        private void InternalUncollapse(ColumnDefinition columnDefinition)
        {
            // get the position to insert at
            var insertPosition = GetInsertPosition(columnDefinition);

            // insert a new column at the given position (or just add it at the end)
            InsertColumnDefintion(insertPosition, columnDefinition);

            // move all the child object who is in the same or greater position
            ShiftChildren(insertPosition);

            // show collapsed children
            ShowCollapsedChildren(columnDefinition, insertPosition);

            // reset column widths
            ResetColumnSizes();
        }

        /// <summary>
        /// Determines what index the given column should be inserted at.
        /// </summary>
        /// <param name="columnDefinition">The column to insert.</param>
        /// <returns>A column index.</returns>
        private int GetInsertPosition(ColumnDefinition columnDefinition)
        {
            var defaultIndex = _columns[columnDefinition].DefaultColumnIndex;

            // Exit early if the default index is out of bounds
            if (defaultIndex > _columns.Count || defaultIndex < 0)
            {
                return ColumnDefinitions.Count;
            }

            // Exit early if the default index is zero: the column should be inserted at the begining.
            if (defaultIndex == 0)
            {
                return defaultIndex;
            }

            // Assume we're going to insert this at the end.
            var result = ColumnDefinitions.Count;

            // Iterate through the currnet definitions and find the first one that's at a greater
            // position than the default position and insert this column at that position.
            for (var i = 0; i < ColumnDefinitions.Count; i++)
            {
                var current = ColumnDefinitions[i];
                // The column goes in front of the first visible column whose default index is at
                // least its own. Example: defaults 0,2,3 are visible and default 1 is uncollapsed,
                // so it lands at position 1.
                if (defaultIndex <= _columns[current].DefaultColumnIndex)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Increments the colum index of all children by one if their
        /// column index is is greater than the given insert position.
        /// </summary>
        /// <param name="insertPosition">The column insert index.</param>
        private void ShiftChildren(int insertPosition)
        {
            int columnPosition;
            foreach (UIElement child in Children)
            {
                columnPosition = Grid.GetColumn(child);
                if (columnPosition >= insertPosition)
                {
                    Grid.SetColumn(child, columnPosition + 1);
                }
            }
        }

        /// <summary>
        /// Set the collapsed children to visible and move them back to the
        /// position they were at before they were collapsed.
        /// </summary>
        /// <param name="columnDefinition">The column that was collapsed.</param>
        /// <param name="insertPosition">The column index to move the children.</param>
        private void ShowCollapsedChildren(ColumnDefinition columnDefinition, int insertPosition)
        {
            foreach (var child in _columns[columnDefinition].Children)
            {
                ToggleVisibility(child);
                Grid.SetColumn(child, insertPosition);
            }

            _columns[columnDefinition].Children.Clear();

            List<UIElement> hiddenChildren;
            if (_hiddenColumnChildren.TryGetValue(columnDefinition, out hiddenChildren))
            {
                foreach (var child in hiddenChildren)
                {
                    Grid.SetColumn(child, insertPosition);
                }

                _hiddenColumnChildren.Remove(columnDefinition);
            }
        }

        /// <summary>
        /// Resets column size to their orginal value as defined
        /// by the CollpasibleGridColumn.DefaultWidth attached dependency value.
        /// </summary>
        private void ResetColumnSizes()
        {
            if (!ResetColumnSizeAfterCollapse)
            {
                return;
            }
            foreach (ColumnDefinition column in ColumnDefinitions)
            {
                // Every visible column goes back to its attached DefaultWidth. Columns without one
                // fall back to Auto, the property's default.
                column.Width = (GridLength)column.GetValue(CollapsibleGridColumn.DefaultWidthProperty);
            }
        }

        /// <summary>
        /// Get the column definition at a certain index.
        /// </summary>
        /// <param name="defaultColumnIndex">The index of the column definition.</param>
        /// <returns>A Column Definition or null if there is no column at that index.</returns>
        private ColumnDefinition GetColumnDefinition(int defaultColumnIndex)
        {
            // If no column matches, FirstOrDefault returns a default KeyValuePair, and its null
            // Key gives the "not mapped" result.
            return _columns.Where(c => c.Value.DefaultColumnIndex == defaultColumnIndex).FirstOrDefault().Key;
        }

        /// <summary>
        /// Insers a column defintion into a panel.
        /// </summary>
        /// <param name="index">The index to insert.</param>
        /// <param name="columnToShow">The column to insert.</param>
        private void InsertColumnDefintion(int index, ColumnDefinition columnToShow)
        {
            // An index outside 0..Count would make Insert throw, so such an index appends the
            // column at the end instead.
            if (index >= 0 && index <= ColumnDefinitions.Count)
            {
                ColumnDefinitions.Insert(index, columnToShow);
            }
            else
            {
                ColumnDefinitions.Add(columnToShow);
            }

            _columns[columnToShow].IsCollapsed = false;
        }

        /// <summary>
        /// Removes a column definition from the panel.
        /// </summary>
        /// <param name="columnToHide">The column to remove.</param>
        private void RemoveColumnDefinition(ColumnDefinition columnToHide)
        {
            _columns[columnToHide].IsCollapsed = true;
            ColumnDefinitions.Remove(columnToHide);
        }

        /// <summary>
        /// Toggles the visibility of a ui element between hidden and visible.
        /// </summary>
        /// <param name="uiElement">The UI element to show or hide.</param>
        private static void ToggleVisibility(UIElement uiElement)
        {
            // Anything that is not Visible, including Hidden, becomes Visible. Only Visible
            // becomes Collapsed.
            uiElement.Visibility = uiElement.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
