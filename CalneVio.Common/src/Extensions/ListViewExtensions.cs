namespace CalneVio.Common.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    using CalneVio.Common.Adorners;
    using CalneVio.Common.Controls;
    using CalneVio.Common.Framework;

    /// <summary>
    ///     Attached property for ListViews to allow GridViewColumns to be sortable, will be automatically enabled if provided with required properties
    /// </summary>
    public static class ListViewExtensions
    {
        #region Constants and Fields

        /// <summary>
        /// These are the floors used by GetEffectiveColumnWidth. A header narrower than 2 counts as
        /// 2, and SortingIconWidth is always added on top to leave room for the sort marker. A
        /// header desiring 60 gives a minimum of 72, and one desiring 0 gives 14.
        /// </summary>
        private const double MinimunColumnWidth = 2;
        private const double SortingIconWidth = 12;

        /// <summary>
        ///     A dictionary containing column widths for columns in listview
        /// </summary>
        private static Dictionary<GridViewColumn, double> columnWidths = new Dictionary<GridViewColumn, double>();

        /// <summary>
        ///     A dictionary containing vertical scrollbar width for listviews
        /// </summary>
        private static Dictionary<ListView, double> listViewScrollBar = new Dictionary<ListView, double>();

        /// <summary>
        ///     Store all GridViewColumns and their sort directions.
        /// </summary>
        private static readonly Dictionary<GridViewColumnEx, Dictionary<SortDescription, ListSortDirection>> __columnSortDirections = new Dictionary<GridViewColumnEx, Dictionary<SortDescription, ListSortDirection>>();

        /// <summary>
        ///     A list containing Columns with unspecified widths
        /// </summary>
        private static IList<GridViewColumn> ColumnsWithUnspecifiedWidth = new List<GridViewColumn>();

        /// <summary>
        ///     Defines the SortListViewColumns attached property.
        /// </summary>
        public static readonly DependencyProperty SortListViewColumns =
            DependencyProperty.RegisterAttached(
                "SortListViewColumns",
                typeof(bool),
                typeof(ListViewExtensions),
                new PropertyMetadata(false, SortListViewColumnChanged));

        /// <summary>
        ///     Defines the StrechListViewColumns attached property.
        /// </summary>
        public static readonly DependencyProperty StretchListViewColumns =
            DependencyProperty.RegisterAttached(
                "StretchListViewColumns",
                typeof(bool),
                typeof(ListViewExtensions),
                new UIPropertyMetadata(true, null, OnCoerceStretch));

        /// <summary>
        ///     Defines the MinWidthListViewColumns attached property.
        /// </summary>
        public static readonly DependencyProperty MinWidthListViewColumns =
            DependencyProperty.RegisterAttached(
                "MinWidthListViewColumns",
                typeof(bool),
                typeof(ListViewExtensions),
                new PropertyMetadata(false, OnGridViewColumnWidthChanged));

        /// <summary>
        ///     Defines the DynamicColumnVisibility attached property.
        /// </summary>
        public static readonly DependencyProperty DynamicColumnVisibilityProperty =
            DependencyProperty.RegisterAttached(
                "DynamicColumnVisibility",
                typeof(bool),
                typeof(ListViewExtensions),
                new PropertyMetadata(false, OnDynamicColumnVisibilityChanged));

        /// <summary>
        ///     Defines the IsColumnVisible attached property.
        /// </summary>
        public static readonly DependencyProperty IsColumnVisibleProperty =
            DependencyProperty.RegisterAttached(
                "IsColumnVisible",
                typeof(bool),
                typeof(ListViewExtensions),
                new PropertyMetadata(true, OnColumnVisibilityChanged));

        /// <summary>
        ///     Bindable Property Attached to a <see cref="ListBox"/>
        ///     to allow for two way binding support for selected items
        /// </summary>
        public static readonly DependencyProperty SelectedItemsSourceProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItemsSource",
                typeof(IList),
                typeof(ListViewExtensions),
                new PropertyMetadata(null, OnSelectedItemsSourceChanged));

        /// <summary>
        /// Internal Property to indicate if the Selected Items are changing
        /// </summary>
        private static readonly DependencyPropertyKey IsResynchingPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "IsResynching",
                typeof(bool),
                typeof(ListViewExtensions),
                new PropertyMetadata(false));

        #endregion

        #region public members

        /// <summary>
        /// Sets the control as sortable
        /// </summary>
        /// <param name="d">the control to make sortable</param>
        /// <param name="sort">true if the control should be sortable</param>
        public static void SetSortListViewColumns(DependencyObject d, bool sort)
        {
            d.SetValue(SortListViewColumns, sort);
        }

        /// <summary>
        /// Returns a value indicating whether the requested control is sortable
        /// </summary>
        /// <param name="d">the control to check</param>
        /// <returns>true if the control is sortable</returns>
        public static bool GetSortListViewColumns(DependencyObject d)
        {
            return (bool)d.GetValue(SortListViewColumns);
        }

        /// <summary>
        /// Returns a value indicating whether the requested control is resizeable
        /// </summary>
        /// <param name="obj">the control to check</param>
        /// <returns>true if the control is resizeable</returns>
        public static bool GetStretchListViewColumns(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchListViewColumns);
        }

        /// <summary>
        /// Sets the control as resizeable
        /// </summary>
        /// <param name="obj">the control to set</param>
        /// <param name="value">true if the control is resizeable</param>
        public static void SetStretchListViewColumns(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchListViewColumns, value);
        }

        /// <summary>
        /// Hooks the listview's loaded and size changed events when the stretch property is set to true.
        /// </summary>
        /// <param name="source"> The Source. </param>
        /// <param name="value"> The value. </param>
        /// <returns> The coerce value. </returns>
        /// <exception cref="ArgumentException"> Thrown when the source is not a ListView. </exception>
        public static object OnCoerceStretch(DependencyObject source, object value)
        {
            ListView listView = source as ListView;
            if (listView == null)
            {
                throw new System.ArgumentException("This property may only be used on ListViews");
            }

            // The hooks are set from the coerce callback, which runs whenever a value is set, true
            // or false. Detaching first keeps a repeated coercion from subscribing twice, and false
            // leaves the listview unhooked. The value itself is returned unchanged. Any target that
            // is not a ListView throws.
            listView.Loaded -= OnListViewLoaded;
            listView.SizeChanged -= OnListViewSizeChanged;
            if ((bool)value)
            {
                listView.Loaded += OnListViewLoaded;
                listView.SizeChanged += OnListViewSizeChanged;
            }

            return value;
        }

        /// <summary>
        /// Sets the control as min-sizeable
        /// </summary>
        /// <param name="d">the control to set</param>
        /// <param name="value">true if the control is min-sizeable</param>
        public static void SetMinWidthListViewColumns(DependencyObject d, bool value)
        {
            d.SetValue(MinWidthListViewColumns, value);
        }

        /// <summary>
        /// Returns a value indicating whether the requested control is min-sizeable
        /// </summary>
        /// <param name="d">the control to check</param>
        /// <returns>true if the control is min-sizeable</returns>
        public static bool GetMinWidthListViewColumns(DependencyObject d)
        {
            return (bool)d.GetValue(MinWidthListViewColumns);
        }

        /// <summary>
        /// Sets whether the columns of the listview are shown or hidden dynamically
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <param name="value"> The value. </param>
        public static void SetDynamicColumnVisibility(DependencyObject obj, bool value)
        {
            obj.SetValue(DynamicColumnVisibilityProperty, value);
        }

        /// <summary>
        /// Gets whether the columns of the listview are shown or hidden dynamically
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <returns> whether dynamic columns are visible </returns>
        public static bool GetDynamicColumnVisibility(DependencyObject obj)
        {
            return (bool)obj.GetValue(DynamicColumnVisibilityProperty);
        }

        /// <summary>
        /// Gets whether the column is visible
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <returns> whether the column is visible </returns>
        public static bool GetIsColumnVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsColumnVisibleProperty);
        }

        /// <summary>
        /// Sets whether the column is visible
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <param name="value"> The value. </param>
        public static void SetIsColumnVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsColumnVisibleProperty, value);
        }

        /// <summary>
        /// Invoked when the visibility of a column changes
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <param name="eventArgs"> event arguments. </param>
        private static void OnColumnVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs eventArgs)
        {
            GridViewColumn gridViewColumn = obj as GridViewColumn;
            if (gridViewColumn == null)
            {
                return;
            }

            // Find whether the column is parented by a ListView.
            DependencyObject parent = gridViewColumn.Header as DependencyObject;
            // The walk starts from the header object itself. A header that is not a
            // DependencyObject, such as a plain string, finds no ListView, and the change is
            // ignored.
            while (parent != null && !(parent is ListView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent is ListView)
            {
                UpdateColumnVisibility(parent as ListView);
            }
        }

        /// <summary>
        /// Invoked when the dynamic column visibility of a listview changes
        /// </summary>
        /// <param name="obj"> An object. </param>
        /// <param name="eventArgs"> event arguments. </param>
        private static void OnDynamicColumnVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs eventArgs)
        {
            ListView listView = obj as ListView;
            if (listView != null)
            {
                bool newValue = (bool)eventArgs.NewValue;
                // Only a change to true subscribes. TargetUpdated is raised only by bindings with
                // NotifyOnTargetUpdated set.
                if (newValue)
                {
                    // Subscribe for loaded event, target updated event, and data context changed events.
                    listView.Loaded += (sender, e) => UpdateColumnVisibility((ListView)sender);
                    listView.TargetUpdated += (sender, e) => UpdateColumnVisibility((ListView)sender);
                    listView.DataContextChanged += (sender, e) => UpdateColumnVisibility((ListView)sender);
                }
            }
        }

        /// <summary>
        /// Removes the invisible columns from the listview
        /// </summary>
        /// <param name="ListViewEx"> The listview. </param>
        private static void UpdateColumnVisibility(ListView ListViewEx)
        {
            if (ListViewEx == null)
            {
                return;
            }

            GridView gridView = ListViewEx.View as GridView;
            if (gridView == null)
            {
                return;
            }

            // Find all columns such that IsColumnVisibile property is false.
            List<GridViewColumn> toRemove = new List<GridViewColumn>();
            // The columns are collected first, because removing from gridView.Columns while
            // enumerating it would throw.
            foreach (GridViewColumn column in gridView.Columns)
            {
                if (!GetIsColumnVisible(column))
                {
                    toRemove.Add(column);
                }
            }

            // Remove the invisible columns from the gridView.
            foreach (GridViewColumn column in toRemove)
            {
                // Columns are removed, not collapsed; setting IsColumnVisible back to true does
                // not re-add them here.
                gridView.Columns.Remove(column);
            }
        }

        #endregion

        #region private members

        // Handling internal change events for sorting
        /// <summary>
        /// Invoked when the sortable property changes
        /// </summary>
        /// <param name="d"> The d. </param>
        /// <param name="e"> The e. </param>
        private static void SortListViewColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listView = d as ListView;

            if (listView == null)
            {
                return;
            }

            ManageEvents(listView, (bool)e.NewValue);
        }

        /// <summary>
        /// Subscribes or unsubscribes the column header click events
        /// </summary>
        /// <param name="lv"> The lv. </param>
        /// <param name="subscribeEvent"> The subscribe event. </param>
        private static void ManageEvents(ListView lv, bool subscribeEvent)
        {
            if (lv != null)
            {
                GridView gv = lv.View as GridView;
                if (gv != null)
                {
                    foreach (GridViewColumn column in gv.Columns)
                    {
                        // Only headers supplied as GridViewColumnHeader objects get the click
                        // handler; a header given as plain content never sorts.
                        var header = column.Header as GridViewColumnHeader;
                        if (header != null)
                        {
                            if (subscribeEvent)
                            {
                                header.Click += OnColumnHeaderClicked;
                            }
                            else
                            {
                                header.Click -= OnColumnHeaderClicked;
                            }
                        }
                    }
                }

                if (subscribeEvent)
                {
                    // When View is replaced, OnViewPropertyChanged hooks the new view's headers. A
                    // new PropertyMonitor is created on every subscribe.
                    var propertyMonitor = new PropertyMonitor(lv, ListView.ViewProperty);
                    propertyMonitor.PropertyChanged += OnViewPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Invoked when the view of the listview changes
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnViewPropertyChanged(object sender, System.EventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                GridView gv = listView.View as GridView;
                if (gv != null)
                {
                    foreach (GridViewColumn column in gv.Columns)
                    {
                        var header = column.Header as GridViewColumnHeader;
                        if (header != null)
                        {
                            header.Click += OnColumnHeaderClicked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when a column header is clicked
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnColumnHeaderClicked(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = sender as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }
        
            var listView = VisualTreeHelperExtensions.GetAncestor<ListView>(header);
            DoSortByColumn(listView, header);
        }

        /// <summary>
        /// Sorts the listview by the column of the given header
        /// </summary>
        /// <param name="listView">
        /// The list view.
        /// </param>
        /// <param name="header">
        /// The header.
        /// </param>
        public static void DoSortByColumn(this ListView listView, GridViewColumnHeader header)
        {
            GridViewColumnEx column = header.Column as GridViewColumnEx;
            // Sorting needs a GridViewColumnEx column and at least one item; otherwise the click
            // does nothing.
            if (listView == null || column == null ||  listView.Items.Count == 0)
            {
                return;
            }

            // use set comparer.
            var comparer = GridViewColumnEx.GetCustomSort(column);
            if (comparer != null)
            {
                // ItemsSource must have a ListCollectionView as its default view, since CustomSort
                // exists only there; for other views the cast throws.
                ListCollectionView collection = (ListCollectionView)CollectionViewSource.GetDefaultView(listView.ItemsSource);

                bool dataChanged = false;
                if (collection.CustomSort != null)
                {
                    // Clicking the column that supplied the active comparer flips its direction.
                    // Any other custom-sort column restarts at its default direction.
                    dataChanged = collection.CustomSort.Equals(comparer);                
                }

                if (dataChanged)
                {
                    comparer.SwitchDirection();
                }
                else
                {
                    comparer.ResetDefaultColumnDirection();
                }

                // The comparer is changed before it is assigned, and it is applied under
                // DeferRefresh so the view sorts once.
                using (collection.DeferRefresh())
                {
                    collection.CustomSort = comparer;
                }

                ClearColumnAdorners(header.Parent as GridViewHeaderRowPresenter);

                if (column.ShowAdorner)
                {
                    var sortAdorner = new SortAdorner(header, comparer.ColumnDirection);
                    sortAdorner.IsHitTestVisible = false;
                    header.AddAdorner(sortAdorner);
                }
            }
            else
            {
                SortDescriptionCollection sortDescriptions = GridViewColumnEx.GetSortDescriptions(column);
                if (sortDescriptions.Count < 1)
                {
                    // With no SortDescriptions, the column sorts by the path of its
                    // DisplayMemberBinding, ascending on the first click. A column with neither
                    // cannot sort.
                    var defaultBinding = column.DisplayMemberBinding as Binding;
                    if (defaultBinding == null)
                    {
                        return;
                    }

                    string defaultPropertyName = ((Binding)column.DisplayMemberBinding).Path.Path;
                    sortDescriptions.Add(new SortDescription(defaultPropertyName, ListSortDirection.Ascending));
                }

                using (listView.Items.DeferRefresh())
                {
                    // Clearing first means only the clicked column's descriptions order the items;
                    // sorts from other columns are dropped.
                    listView.Items.SortDescriptions.Clear();
                    
                    // Sort Descriptions can change so we need to save a temporary collection to use
                    // later when adding the SortAdorner to the GridView
                    var tempSortDescriptions = new SortDescriptionCollection();

                    foreach (SortDescription sortDescription in sortDescriptions)
                    {
                        // The first click on a description uses its own direction, and each later
                        // click reverses the last direction used. Starting from Ascending,
                        // successive clicks give Ascending, Descending, Ascending.
                        ListSortDirection direction = GetToggledSortDirection(column, sortDescription);

                        // Add new sort description with toggled direction.
                        var descr = new SortDescription(sortDescription.PropertyName, direction);
                        tempSortDescriptions.Add(descr);
                        listView.Items.SortDescriptions.Add(descr);
                    }

                    // Only the clicked column shows a sort adorner.
                    ClearColumnAdorners(header.Parent as GridViewHeaderRowPresenter);

                    if (column.ShowAdorner)
                    {
                        // When a column sorts by several properties, the marker shows only the
                        // first description's direction.
                        var sortAdorner = new SortAdorner(header, tempSortDescriptions[0].Direction);
                        sortAdorner.IsHitTestVisible = false;
                        header.AddAdorner(sortAdorner);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the sort adorner on the header of the column whose comparer is the list's current
        /// custom sort.
        /// </summary>
        public static void SetSortAdorner(this ListView listView)
        {
            var collection = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
            var gridView = listView.View as GridView;
            if (collection == null || collection.CustomSort == null || gridView == null)
            {
                return;
            }

            foreach (GridViewColumn column in gridView.Columns)
            {
                var header = column.Header as GridViewColumnHeader;
                var columnEx = column as GridViewColumnEx;
                if (header == null || columnEx == null || !columnEx.ShowAdorner || !collection.CustomSort.Equals(GridViewColumnEx.GetCustomSort(columnEx)))
                {
                    continue;
                }
                header.ClearAdorners();
                var sortAdorner = new SortAdorner(header, ((ColumnComparer)collection.CustomSort).ColumnDirection);
                sortAdorner.IsHitTestVisible = false;
                header.AddAdorner(sortAdorner);
            }
        }

        /// <summary>
        /// Removes the sort adorners from all column headers
        /// </summary>
        /// <param name="gridView">
        /// The grid view.
        /// </param>
        private static void ClearColumnAdorners(GridViewHeaderRowPresenter gridView)
        {
            if (gridView != null)
            {
                foreach (GridViewColumn column in gridView.Columns)
                {
                    // Every non-null header must be a GridViewColumnHeader for this cast.
                    if (column.Header != null)
                    {
                        ((GridViewColumnHeader)column.Header).ClearAdorners();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles and stores the sort direction of a sort description of a column
        /// </summary>
        /// <param name="column">
        /// The column.
        /// </param>
        /// <param name="sortDescription">
        /// The sort Description.
        /// </param>
        /// <returns>
        /// The Get Toggled Sort Direction.
        /// </returns>
        private static ListSortDirection GetToggledSortDirection(GridViewColumnEx column, SortDescription sortDescription)
        {
            // Check if dictionary contains sort descriptions for column.
            if (!__columnSortDirections.ContainsKey(column))
            {
                // Directions are remembered per column and per original SortDescription.
                // SortDescription compares by property name and direction, so the key must always
                // be the unmodified description from the column.
                __columnSortDirections.Add(column, new Dictionary<SortDescription, ListSortDirection>());   
            }

            // Update sort direction for sort description toggled.
            __columnSortDirections[column][sortDescription] = __columnSortDirections[column].ContainsKey(sortDescription) ?
                GetReverseDirection(__columnSortDirections[column][sortDescription]) : sortDescription.Direction;
            return __columnSortDirections[column][sortDescription];
        }

        /// <summary>
        /// Returns the opposite sort direction
        /// </summary>
        /// <param name="sortDirection">
        /// The sort direction.
        /// </param>
        /// <returns>
        /// The Get Reverse Direction.
        /// </returns>
        private static ListSortDirection GetReverseDirection(ListSortDirection sortDirection)
        {
            return sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        // Code that handles columns resizing when ListView size changes
        #region Resizeable Column Code

        #region OnListViewSizeChanged
        /// <summary>
        /// Invoked when the size of the ListViewEx changes.  Will set the widths of the columns when the listview size increases or decreases
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Arguments</param>
        private static void OnListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Size changes before Loaded are ignored; OnListViewLoaded sets the first widths.
            if (listView != null && listView.IsLoaded)
            {
                // A previous width of 0 marks the first layout. Initial widths are set instead of
                // scaling proportions from a width of 0.
                if (e.PreviousSize.Width == 0)
                {
                    // This means that we are being loaded for the first time.  Let's sort out the widths
                    SetInitialColumnWidths(listView);
                    return;
                }

                if (e.WidthChanged)
                {
                    bool isListViewShrinking = true;
                    double lvWidthChange = e.NewSize.Width - e.PreviousSize.Width;
                    if (lvWidthChange > 0)
                    {
                        isListViewShrinking = false;
                    }

                    // The width before the change is passed on, because column proportions are
                    // taken relative to it.
                    SetColumnWidthsOnListViewSizeChanged(listView, e.PreviousSize.Width, isListViewShrinking);
                }
            }
        }
        #endregion

        #region SetColumnWidthsOnListViewSizeChanged
        /// <summary>
        /// Sets the Column Widths when the size of the ListViewEx changes
        /// </summary>
        /// <param name="listView">The listview object</param>
        /// <param name="lvOriginalWidth">The original width of the ListViewEx</param>
        /// <param name="isListViewShrinking">Whether or not the listview is shrinking</param>
        private static void SetColumnWidthsOnListViewSizeChanged(ListView listView, double lvOriginalWidth, bool isListViewShrinking)
        {
            GridView gridView = listView.View as GridView;
            if (gridView == null)
            {
                return;
            }

            // Determine if a vertical scrollbar is present and record its width
            double prevScrollbarSpace;
            // A list view with no stored entry reads as 0, as if no scrollbar was shown before.
            // The new scrollbar width is stored at the end of this method for the next comparison.
            listViewScrollBar.TryGetValue(listView, out prevScrollbarSpace);
            double newScrollbarSpace = GetScrollBarWidth(listView);

            // Determine the Resizeable columns, and the nonResizeable width total
            var resizeableColumns = new List<GridViewColumn>();
            double nonResizeableWidth = 0.0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Shrinking code sections
                if (isListViewShrinking)
                {
                    // The resizing code casts every Header to GridViewColumnHeader, so columns in
                    // a stretched list view need header objects rather than plain content.
                    var columnHeader = (GridViewColumnHeader)column.Header;

                    double effectiveWidth = GetEffectiveColumnWidth(columnHeader);

                    // Nonresizeable column if width is at minimum width
                    if (columnHeader.Column.ActualWidth <= effectiveWidth)
                    {
                        // While shrinking, a column already at or under its effective minimum is
                        // frozen, and its current width counts as non-resizeable.
                        nonResizeableWidth += columnHeader.Column.ActualWidth;
                        continue;
                    }
                }

                var columnX = column as GridViewColumnEx;
                // A GridViewColumnEx with a numeric FixedWidth stays out of proportional resizing.
                // A plain GridViewColumn is always resizeable here.
                if (columnX != null && !double.IsNaN(columnX.FixedWidth))
                {
                    // This column has a fixed width.  It should be counted as non-resizeable width
                    nonResizeableWidth += columnX.FixedWidth;
                }
                else
                {
                    // Resizeable
                    resizeableColumns.Add(column);
                }
            }

            // Resize the columns such that they retain their relative percentages of the entire listview
            var columnWidthPercents = new Dictionary<GridViewColumn, double>();
            double columnWidthSpaceAvailable = lvOriginalWidth - nonResizeableWidth;
            foreach (GridViewColumn column in resizeableColumns)
            {
                // Each resizeable column gets its share of the old usable width. Example: an old
                // width of 500 with 100 non-resizeable leaves 400, so a 100-wide column gets 0.25.
                // If the new width leaves 600 for these columns, that column becomes 150.
                columnWidthPercents.Add(column, column.ActualWidth / columnWidthSpaceAvailable);
            }

            // Set the new columns widths relative to the percentages
            double newColumnWidthSpace = 0;
            // A scrollbar that has just appeared, or whose width is unchanged, is subtracted from
            // the space the resizeable columns share.
            if ((prevScrollbarSpace == 0 && newScrollbarSpace > 0) || (prevScrollbarSpace == newScrollbarSpace))
            {
                newColumnWidthSpace = listView.ActualWidth - newScrollbarSpace - nonResizeableWidth;
            }

            // A scrollbar that has just disappeared gives its width to the columns.
            if (prevScrollbarSpace > 0 && newScrollbarSpace == 0)
            {
                newColumnWidthSpace = listView.ActualWidth - nonResizeableWidth;
            }

            foreach (GridViewColumn column in columnWidthPercents.Keys)
            {
                double columnPercent;
                if (columnWidthPercents.TryGetValue(column, out columnPercent))
                {
                    SetColumnWidthAndUpdateDictionary(column, newColumnWidthSpace * columnPercent);
                }
            }

            // Now that we've resized, check whether the columns fit in the listview
            // Get the total columns width
            double totalColumnsWidth = gridView.Columns.Sum(column => column.Width);

            // Find the amount of extra space we have
            double extraSpaceInListView = listView.ActualWidth - totalColumnsWidth;

            // Spread the difference over the resizeable columns
            double amountToAdjust = 0;
            // This total is summed from Width, not ActualWidth. One column with a NaN (Auto) width
            // makes it NaN, and then neither adjustment below runs, because every comparison with
            // NaN is false. Example: a width of 600, columns totalling 620 and a 17 scrollbar
            // shrink the resizeable columns by 37, split by their percentages.
            if (extraSpaceInListView < 0)
            {
                amountToAdjust = newScrollbarSpace > 0 ? Math.Abs(extraSpaceInListView) + newScrollbarSpace : Math.Abs(extraSpaceInListView);
                SetResizeableColumnWidthsByPercent(columnWidthPercents, amountToAdjust, true);
            }

            if (extraSpaceInListView > 0)
            {
                if (newScrollbarSpace > 0)
                {
                    if (extraSpaceInListView - newScrollbarSpace < 0)
                    {
                        amountToAdjust = newScrollbarSpace + extraSpaceInListView;
                        SetResizeableColumnWidthsByPercent(columnWidthPercents, amountToAdjust, true);
                    }
                    else
                    {
                        // The columns grow only by the space left after the scrollbar: 50 spare
                        // with a 17 scrollbar grows them by 33 in total.
                        amountToAdjust = extraSpaceInListView - newScrollbarSpace;
                        SetResizeableColumnWidthsByPercent(columnWidthPercents, amountToAdjust, false);
                    }
                }
                else
                {
                    // With no scrollbar, all spare space is shared out by percentage.
                    amountToAdjust = extraSpaceInListView;
                    SetResizeableColumnWidthsByPercent(columnWidthPercents, amountToAdjust, false);
                }
            }

            // make sure no column fell below its minimum width
            if (isListViewShrinking)
            {
                // total width that the columns have shrunk
                double totalShrinkAmount = 0.0;

                // Proportional shrinking can push columns below their minimum. Each such column is
                // raised back to it, and the total added is tallied.
                foreach (var column in resizeableColumns)
                {
                    var columnHeader = (GridViewColumnHeader)column.Header;
                    double effectiveWidth = GetEffectiveColumnWidth(columnHeader);

                    if (columnHeader.Column.ActualWidth < effectiveWidth)
                    {
                        // save the width
                        totalShrinkAmount += (effectiveWidth - columnHeader.Column.ActualWidth);
                        SetColumnWidthAndUpdateDictionary(column, effectiveWidth);
                    }
                }

                if (totalShrinkAmount > 0)
                {
                    // adjust the widths accordingly on the resizeable column
                    foreach (GridViewColumn column in resizeableColumns)
                    {
                        var columnHeader = (GridViewColumnHeader)column.Header;
                        double effectiveWidth = GetEffectiveColumnWidth(columnHeader);

                        // The tally is taken from the first resizeable column that can lose all of
                        // it and stay above its minimum. If none can, the columns keep the extra
                        // width.
                        if ((columnHeader.Column.ActualWidth - totalShrinkAmount) > effectiveWidth)
                        {
                            SetColumnWidthAndUpdateDictionary(column, column.ActualWidth - totalShrinkAmount);
                            break;
                        }
                    }
                }
            }

            // Store the vertical scrollbar amount
            listViewScrollBar[listView] = newScrollbarSpace;
        }

        /// <summary>
        /// Updates the columns when the size of the ListViewEx changes
        /// </summary>
        /// <param name="columnWidthPercents">The dictionary of columns and their percentages</param>
        /// <param name="amountToAdjust">The amount to adjust them by</param>
        /// <param name="reduce">Whether or not to make them smaller.  If false, the columns will be made bigger</param>
        private static void SetResizeableColumnWidthsByPercent(Dictionary<GridViewColumn, double> columnWidthPercents, double amountToAdjust, bool reduce)
        {
            foreach (GridViewColumn column in columnWidthPercents.Keys)
            {
                double columnPercent;
                if (columnWidthPercents.TryGetValue(column, out columnPercent))
                {
                    if (reduce)
                    {
                        // The compound assignment writes column.Width first, then the helper
                        // writes the same value and records it. Each column moves by amount × its
                        // percent, e.g. 37 × 0.4 = 14.8.
                        SetColumnWidthAndUpdateDictionary(column, column.Width -= amountToAdjust * columnPercent);
                    }
                    else
                    {
                        SetColumnWidthAndUpdateDictionary(column, column.Width += amountToAdjust * columnPercent);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Invoked when the vertical scrollbar within the listview has its visibility changed.
        /// </summary>
        /// <param name="sender">The object that sent the command</param>
        /// <param name="dependencyPropertyChangedEventArgs">Event Arguments</param>
        private static void OnVertScrollBarVisibilityChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var listView = VisualTreeHelperExtensions.GetAncestor<ListView> (sender as DependencyObject);
            SetColumnWidthsOnScrollbarVisibilityChanged(listView);
        }

        #region SetColumnWidthsOnScrollbarVisibilityChanged
        /// <summary>
        /// Sets the column widths when the vertical scrollbar in the ListViewEx has its visibility changed
        /// </summary>
        /// <param name="listView">The listview object</param>
        private static void SetColumnWidthsOnScrollbarVisibilityChanged(ListView listView)
        {
            GridView gridView = listView.View as GridView;
            if (gridView == null)
            {
                return; // No columns
            }

            double scrollbarWidth = GetScrollBarWidth(listView);
            // Only the appearance of the scrollbar is handled here. When it disappears, the widths
            // stay as they are.
            if (scrollbarWidth == 0)
            {
                // Scrollbar isn't visible, nothing to adjust
                return;
            }

            // get the total columns width
            double totalColumnsWidth = gridView.Columns.Sum(column => column.ActualWidth);
            // Nothing shrinks while the columns still fit beside the scrollbar.
            if (totalColumnsWidth <= (listView.ActualWidth - scrollbarWidth))
            {
                // In case the columns fit, we don't wanna shrink the columns
                return;
            }

            // Iterate from the last column backwards, shrinking the first column that can make room for the scrollbar
            for (int i = gridView.Columns.Count - 1; i >= 0; i--)
            {
                // Example with a 17 scrollbar: a last column of 80 with minimum 72 cannot give up
                // 17, so it is set to 72 and the search moves left. A 150 column with minimum 60
                // then becomes 133 and the loop stops. A column narrower than its minimum is
                // raised to it along the way.
                var gridViewColumnHeader = (GridViewColumnHeader)gridView.Columns[i].Header;
                double effectiveWidth = GetEffectiveColumnWidth(gridViewColumnHeader);

                // shrink only if we have enough space to do so, without going below the minimum width of the column
                if (gridViewColumnHeader.Column.ActualWidth - scrollbarWidth <= effectiveWidth)
                {
                    SetColumnWidthAndUpdateDictionary(gridViewColumnHeader.Column, effectiveWidth);
                }

                if (gridViewColumnHeader.Column.ActualWidth - scrollbarWidth > effectiveWidth)
                {
                    SetColumnWidthAndUpdateDictionary(gridView.Columns[i], gridViewColumnHeader.Column.ActualWidth - scrollbarWidth);
                    break;
                }
            }
        }
        #endregion

        #endregion

        #region Resizeable GridViewColumn
        /// <summary>
        /// Invoked when the ListViewEx is loaded.
        /// </summary>
        /// <param name="sender">The object that sent the command</param>
        /// <param name="e">Event Arguments</param>
        private static void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                SetInitialColumnWidths(listView);

                ScrollBar listScrollBar = listView.GetChild<ScrollBar>("PART_VerticalScrollBar");
                if (listScrollBar != null)
                {
                    listScrollBar.IsVisibleChanged += OnVertScrollBarVisibilityChanged;
                }
            }
        }

        #region OnGridViewColumnWidthChanged

        /// <summary>
        /// Invoked when a GridViewColumns width has changed
        /// </summary>
        /// <param name="d">The object</param>
        /// <param name="e">Event Arguments</param>
        private static void OnGridViewColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listView = d as ListView;
            if (listView != null)
            {
                // Setup so that when a column resizer has the resize thumb dragged, we will detect it
                listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnGridViewColumnDrag), true);
                listView.AddHandler(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(OnListViewThumbDoubleClicked), true);
            }
        }
        #endregion

        #region ListViewThumbDoubleClicked

        /// <summary>
        /// Invoked when a GridViewColumns thumb is double clicked
        /// Sets up to listen for when the GridViewColumn is resized automatically
        /// </summary>
        /// <param name="o">The object that sent the command</param>
        /// <param name="e">Event Arguments</param>
        private static void OnListViewThumbDoubleClicked(object o, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            // The double-click's original source is an element inside the gripper's template, so
            // the thumb is its TemplatedParent, and the header is the thumb's TemplatedParent. The
            // header then gets a one-shot SizeChanged handler that catches its automatic resize.
            if (originalSource != null && originalSource.GetAncestor<Thumb>() != null)
            {
                // Obtain the thumb as templated parent
                var thumb = originalSource.TemplatedParent as Thumb;
                if (thumb == null)
                {
                    return;
                }

                // Obtain the GridViewColumnHeader
                GridViewColumnHeader header = GetGridViewHeader(thumb);
                if (header == null)
                {
                    return;
                }

                // Setup so that when the presenter changes its size because of double clicking the thumb, we will be notified
                header.SizeChanged += OnGridViewColumnHeaderDoubleClicked;
            }
        }

        #region OnGridViewColumnHeaderDoubleClicked
        /// <summary>
        /// Invoked when a GridViewColumnHeader is double clicked and resized automatically
        /// </summary>
        /// <param name="o">The object that sent the command</param>
        /// <param name="e">Event Arguments</param>
        private static void OnGridViewColumnHeaderDoubleClicked(object o, SizeChangedEventArgs e)
        {
            var header = o as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }

            header.SizeChanged -= OnGridViewColumnHeaderDoubleClicked;  // Chances are a drag may occour while we are dealing with the auto-resize.
            // The handler is already detached, so a size change without a width change ends the
            // handling of this double-click.
            if (!e.WidthChanged)
            {
                return;
            }

            bool isColumnGrowing = false;
            if ((e.NewSize.Width - e.PreviousSize.Width) > 0)
            {
                isColumnGrowing = true;
            }

            double widthChange = System.Math.Abs(e.NewSize.Width - e.PreviousSize.Width);
            ListView listView = header.GetAncestor<ListView>();
            SetColumnWidthsOnHeaderGripperDoubleClicked(listView, header, isColumnGrowing, widthChange);
        }

        /// <summary>
        /// Sets the Column Widths for columns in the ListViewEx when a column has its gripper double clicked
        /// </summary>
        /// <param name="listView">The list view that contains this header</param>
        /// <param name="header">Header we are setting</param>
        /// <param name="isColumnGrowing">Whether or not the column is growing</param>
        /// <param name="widthChange">The amount that the width changed</param>
        private static void SetColumnWidthsOnHeaderGripperDoubleClicked(ListView listView, GridViewColumnHeader header, bool isColumnGrowing, double widthChange)
        {
            GridView gridView = listView.View as GridView;
            if (gridView == null)
            {
                return;
            }

            // For calculation reasons, keep track of various widths
            double widthOfColumnsBefore = 0.0;
            double widthOfColumnsAfter = 0.0;
            double widthOfColumnsAfterNeededToShowAllText = 0.0;
            double totalWidthOfColumns = 0.0;

            // We need to track the columns before and after for the case where they grow
            var columnsAfter = new List<GridViewColumn>();
            var columnsBefore = new List<GridViewColumn>();

            bool isColumnBefore = true;

            foreach (GridViewColumn column in gridView.Columns)
            {
                // The columns are split around the double-clicked header; its own column is in
                // neither list.
                if (column.Header != header)
                {
                    if (isColumnBefore)
                    {
                        widthOfColumnsBefore += column.ActualWidth;
                        columnsBefore.Add(column);
                    }
                    else
                    {
                        // Following columns count at their minimum widths, the room they can be
                        // squeezed to.
                        widthOfColumnsAfterNeededToShowAllText += GetEffectiveColumnWidth((GridViewColumnHeader)column.Header);
                        widthOfColumnsAfter += column.ActualWidth;
                        columnsAfter.Add(column);
                    }
                }
                else
                {
                    isColumnBefore = false;
                }

                if (column.Header == header)
                {
                    // The double-clicked column is counted at its header's ActualWidth after the
                    // resize.
                    totalWidthOfColumns += header.ActualWidth;
                }
                else
                {
                    totalWidthOfColumns += column.ActualWidth;
                }
            }

            // Calculate how much extra width is in listView
            double scrollbarWidth = GetScrollBarWidth(listView);
            // This is the spare space the list view had before the resize, never negative.
            double originalExtraWidthInListView = listView.ActualWidth - scrollbarWidth - totalWidthOfColumns;
            if (originalExtraWidthInListView < 0)
            {
                originalExtraWidthInListView = 0.0;
            }
            
            if (isColumnGrowing)
            {
                double newExtraWidthInListView = listView.ActualWidth - widthOfColumnsBefore - header.ActualWidth - widthOfColumnsAfter - originalExtraWidthInListView - scrollbarWidth;
                double newExtraWidthAfterZeroingCurrentColumn = listView.ActualWidth - widthOfColumnsBefore - header.ActualWidth - widthOfColumnsAfterNeededToShowAllText - originalExtraWidthInListView - scrollbarWidth;
                // Example of growing: a width of 600, no scrollbar, no spare space, 200 before and
                // 150 of minimums after. If even the minimums do not fit, the clicked column is
                // set to 600 − 200 − 150 = 250 and the following columns to their minimums.
                double newExtraWidthAfterMinimizingCurrentColumn = listView.ActualWidth - widthOfColumnsBefore - widthOfColumnsAfterNeededToShowAllText - originalExtraWidthInListView - scrollbarWidth;
                // The new width fits, so it is only recorded.
                if (newExtraWidthInListView >= 0)
                {
                    columnWidths[header.Column] = header.Column.ActualWidth;
                }
                else if (newExtraWidthAfterZeroingCurrentColumn < 0)
                {
                    // The preceding columns are taking up so much room, we can't show them all
                    // Set the grown column to its max width (a filler for remaining space)
                    SetColumnWidthAndUpdateDictionary(header.Column, newExtraWidthAfterMinimizingCurrentColumn);

                    // Set the following columns to their minimums
                    foreach (GridViewColumn column in columnsAfter)
                    {
                        double effWidth = GetEffectiveColumnWidth((GridViewColumnHeader)column.Header);
                        SetColumnWidthAndUpdateDictionary(column, effWidth);
                    }

                    return;
                }
                else
                {
                    // Have to shrink the following columns to grow this column as best as possible
                    // The first following column that can give up the width is shrunk
                    SetColumnWidthsOnDragGrow(columnsAfter, widthChange);
                    columnWidths[header.Column] = header.Column.ActualWidth;
                    return;
                }
            }
            else
            {
                double myMinWidth = GetEffectiveColumnWidth(header);
                double extraWidthFromMinimuming = 0;
                // A column shrunk to or below its minimum is held there, and
                // extraWidthFromMinimuming is what the clamp added back. The first non-fixed
                // following column takes the whole shrink, then gives that amount back if a column
                // can spare it.
                if (header.Column.ActualWidth <= myMinWidth || header.ActualWidth <= myMinWidth)
                {
                    SetColumnWidthAndUpdateDictionary(header.Column, myMinWidth);
                    extraWidthFromMinimuming = myMinWidth - header.ActualWidth;
                }

                // Change the widths of all columns to the right of my Column
                SetColumnWidthsOnDragShrink(columnsAfter, widthChange);

                // Check for extra width
                if (extraWidthFromMinimuming > 0)
                {
                    SetColumnWidthsOnDragGrow(columnsAfter, extraWidthFromMinimuming);
                }

                columnWidths[header.Column] = header.Column.ActualWidth;
                return;
            }
        }

        #endregion
        #endregion
        #endregion

        #region Initial sizing of columns

        /// <summary>
        /// Set the widths of the columns when all the columns are undefined and the LV is loaded for the first time
        /// </summary>
        /// <param name="listView">The listview to set</param>
        private static void SetInitialColumnWidths(ListView listView)
        {
            // Nothing is distributed until the list view has a real width. Both Loaded and the
            // first SizeChanged call this method.
            if (listView.ActualWidth == 0 || double.IsNaN(listView.ActualWidth))
            {
                return;
            }

            GridView gridView = listView.View as GridView;
            if (gridView == null || gridView.Columns.Count == 0)
            {
                return;
            }

            // add the specified widths
            double specifiedWidth = 0;
            var undefinedColumnCounter = new List<GridViewColumn>();
            foreach (GridViewColumn column in gridView.Columns)
            {
                if (double.IsNaN(column.Width))
                {
                    // This list is static and shared by all list views. A column that once had a
                    // NaN width stays in it, so later passes treat it as unspecified even after it
                    // has been given a width. A column that is still NaN is added again on each
                    // pass.
                    ColumnsWithUnspecifiedWidth.Add(column);
                }

                // Only a positive width on a column never seen as NaN counts as specified. A width
                // of zero or less is shared out like NaN.
                if (column.Width > 0 && !ColumnsWithUnspecifiedWidth.Contains(column))
                {
                    specifiedWidth += column.Width;
                }
                else
                {
                    undefinedColumnCounter.Add(column);
                }
            }

            // Scrollbar space
            double scrollbarWidth = GetScrollBarWidth(listView);
            double viewWidth = listView.ActualWidth - scrollbarWidth;

            // Check if we need to allocate space to undefined columns
            if (undefinedColumnCounter.Count > 0)
            {
                // Calculate the width of undefined columns
                double unspecifiedColumnWidth = GetUnspecifiedColumnWidth(specifiedWidth, undefinedColumnCounter.Count, listView.ActualWidth, scrollbarWidth);
                // Each unspecified column gets an equal share of what is left. The share is
                // recomputed after each column, so a column raised to its header MinWidth takes
                // from later ones. Example: a width of 500, no scrollbar, 200 specified and three
                // unspecified give 100 each. If the first has MinWidth 140, the other two get (500
                // − 340) / 2 = 80. A share of 0 or less assigns nothing.
                if (unspecifiedColumnWidth > 0)
                {
                    int controlIndex = 0;
                    foreach (GridViewColumn gridViewColumn in undefinedColumnCounter)
                    {
                        // Get the min width
                        var columnHeader = gridViewColumn.Header as GridViewColumnHeader;
                        if (columnHeader != null && !double.IsNaN(columnHeader.MinWidth) && columnHeader.MinWidth > unspecifiedColumnWidth)
                        {
                            gridViewColumn.Width = columnHeader.MinWidth;
                        }
                        else
                        {
                            gridViewColumn.Width = unspecifiedColumnWidth;
                        }

                        specifiedWidth += gridViewColumn.Width;

                        // After the last column the count is 0, and the division gives a
                        // non-finite double that is never used.
                        controlIndex++;

                        // Update the width calculation for next column
                        unspecifiedColumnWidth = GetUnspecifiedColumnWidth(specifiedWidth, undefinedColumnCounter.Count - controlIndex, listView.ActualWidth, scrollbarWidth);
                    }
                }
            }
            else
            {
                // A case where each column's width is specified, the remaining width
                // is shared out equally between the columns
                double extraWidthPerColumn = (viewWidth - specifiedWidth) / gridView.Columns.Count;

                // Every column gets the same extra, which is negative when the specified widths
                // overflow. Example: a width of 600 with 450 specified over three columns adds 50
                // to each.
                foreach (GridViewColumn column in gridView.Columns)
                {
                    // Set the width
                    double newWidth = column.ActualWidth + extraWidthPerColumn;

                    // Get the minimum width
                    var columnHeader = column.Header as GridViewColumnHeader;
                    double minHeaderWidth;
                    // A column whose header is not a GridViewColumnHeader keeps its width and does
                    // not add to specifiedWidth.
                    if (columnHeader != null)
                    {
                        // Calculate the minWidth based off of the width of it's header size
                        if (columnHeader.DesiredSize.Width < MinimunColumnWidth)
                        {
                            // This is the same floor as in GetEffectiveColumnWidth: 2 plus the
                            // sort icon width.
                            minHeaderWidth = MinimunColumnWidth + SortingIconWidth;
                        }
                        else
                        {
                            minHeaderWidth = columnHeader.DesiredSize.Width + SortingIconWidth;
                        }

                        if (newWidth > 0)
                        {
                            column.Width = newWidth;

                            // If fallen below minWidth, then set it to the minWidth
                            if (column.Width < minHeaderWidth)
                            {
                                column.Width = minHeaderWidth;
                            }

                            if (column.Width < columnHeader.DesiredSize.Width)
                            {
                                column.Width = columnHeader.DesiredSize.Width;
                            }
                        }

                        // Next column
                        specifiedWidth += extraWidthPerColumn;
                    }
                }
            }

            // Give all remaining space to last column
            GridViewColumn fillColumn = gridView.Columns[gridView.Columns.Count - 1];
            // The last column absorbs whatever is left, so the columns exactly fill the width
            // beside the scrollbar, unless that would make it 0 or negative.
            double remainingSpace = viewWidth - specifiedWidth;
            double newFillColumnWidth = fillColumn.ActualWidth + remainingSpace;
            if (newFillColumnWidth > 0)
            {
                fillColumn.Width = fillColumn.ActualWidth + remainingSpace;
            }

            foreach (GridViewColumn column in gridView.Columns)
            {
                // Only columns seen for the first time are recorded; existing entries keep their
                // stored widths.
                if (!columnWidths.ContainsKey(column))
                {
                    columnWidths.Add(column, column.ActualWidth);
                }
            }

            // Update the listviewscrollbar dictionary
            if (!listViewScrollBar.ContainsKey(listView))
            {
                listViewScrollBar.Add(listView, GetScrollBarWidth(listView));
            }
        }

        /// <summary>
        /// Gets the ListView's scrollbar width
        /// </summary>
        /// <param name="listView">The listview to get the scrollbar width from</param>
        /// <returns>The width of the scrollbar</returns>
        private static double GetScrollBarWidth(ListView listView)
        {
            ScrollBar listScrollBar = listView.GetChild<ScrollBar>("PART_VerticalScrollBar");
            return (listScrollBar != null && listScrollBar.IsVisible) ? listScrollBar.Width : 0.0;
        }

        /// <summary>
        /// Calculates the width that an unspecified column will bee
        /// </summary>
        /// <param name="specifiedWidth">The total width of all the specified columns</param>
        /// <param name="unspecifiedColumnCount">How many unspecified columns there are</param>
        /// <param name="listViewWidth">The actual width of the listview</param>
        /// <param name="scrollbarWidth">The width of the vertical scrollbar</param>
        /// <returns>What the width of an unspecified column should be</returns>
        private static double GetUnspecifiedColumnWidth(double specifiedWidth, int unspecifiedColumnCount, double listViewWidth, double scrollbarWidth)
        {
            return (listViewWidth - scrollbarWidth - specifiedWidth) / unspecifiedColumnCount;
        }

        #endregion

        #region Drag Resize
        /// <summary>
        /// Called when a gridview column header thumb gets dragged
        /// Responsible for resizing columns so that they all fit nicely into the listview
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Event Arguments</param>
        private static void OnGridViewColumnDrag(object sender, DragDeltaEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // A zero horizontal change is treated as growing.
            bool isColumnGrowing = (e.HorizontalChange < 0) ? false : true;

            // Verify we have all the needed parts
            var listView = sender as ListView;
            if (listView == null)
            {
                return;
            }

            GridView gridView = listView.View as GridView;
            if (gridView == null)
            {
                return;
            }

            // Obtain the thumb
            var thumb = e.OriginalSource as Thumb;
            if (thumb != null)
            {
                // Obtain the column header
                GridViewColumnHeader header = GetGridViewHeader(thumb);
                if (header == null)
                {
                    return;
                }

                // For calculation reasons, keep track of various widths
                double totalWidthBefore = 0.0;
                double minWidthAfter = 0.0;
                double totalWidthOfColumns = 0.0;
                
                // For where the columns grow, we need to track the columns before and after
                var columnsAfterList = new List<GridViewColumn>();
                var columnsBeforeList = new List<GridViewColumn>();

                bool isColumnBefore = true;
                foreach (GridViewColumn column in gridView.Columns)
                {
                    if (column.Header != header)
                    {
                        if (isColumnBefore)
                        {
                            totalWidthBefore += column.ActualWidth;
                            columnsBeforeList.Add(column);
                        }
                        else
                        {
                            // Following columns contribute their minimum widths, the room they can
                            // be squeezed to.
                            minWidthAfter += GetEffectiveColumnWidth((GridViewColumnHeader)column.Header);
                            columnsAfterList.Add(column);
                        }
                    }
                    else
                    {
                        isColumnBefore = false;
                    }

                    totalWidthOfColumns += column.ActualWidth;
                }

                // Calculate how much extra width is in listView
                double scrollbarWidth = GetScrollBarWidth(listView);
                double originalExtraWidthInListView = listView.ActualWidth - scrollbarWidth - totalWidthOfColumns;
                if (originalExtraWidthInListView < 0)
                {
                    originalExtraWidthInListView = 0.0;
                }

                double widthChangeAfterShrinking = 0.0;
                // The drag is measured from the width last stored in columnWidths, not from
                // e.HorizontalChange. With no stored entry, TryGetValue leaves 0 and the change
                // counts as zero. Every branch below stores the width again, so the next delta
                // starts from there.
                if (columnWidths.TryGetValue(header.Column, out widthChangeAfterShrinking))
                {
                    // Change since the width of the column was last recorded
                    widthChangeAfterShrinking = Math.Abs(header.Column.ActualWidth - widthChangeAfterShrinking);
                }

                if (isColumnGrowing)
                {
                    // The widest this column may become while the following columns keep their minimum widths
                    double maxColumnWidth = listView.ActualWidth - totalWidthBefore - minWidthAfter - originalExtraWidthInListView - scrollbarWidth;
                    // This is the widest the column may be while the following columns keep their
                    // minimums. Example: a width of 800, a 17 scrollbar, 300 before, 150 of
                    // minimums after and no spare space give 333.
                    if (header.Column.ActualWidth > maxColumnWidth)
                    {
                        // The column grew too far, so limit it and set the following columns to their minimums
                        SetColumnWidthAndUpdateDictionary(header.Column, maxColumnWidth);

                        foreach (GridViewColumn column in columnsAfterList)
                        {
                            double effWidth = GetEffectiveColumnWidth((GridViewColumnHeader)column.Header);
                            SetColumnWidthAndUpdateDictionary(column, effWidth);
                        }

                        return;
                    }

                    // Have to shrink the following columns to grow this column as best as possible
                    SetColumnWidthsOnDragGrow(columnsAfterList, widthChangeAfterShrinking);
                    // The width is stored so the next delta is measured from here.
                    columnWidths[header.Column] = header.Column.ActualWidth;
                    return;
                }
                else
                {
                    // A column is shrinking, so change the widths of all columns after this one
                    // This is possible by just shrinking each one down equally.  When a column hits its min, skip it thereafter
                    double myMinWidth = GetEffectiveColumnWidth(header);
                    // When the column is shrunk to or past its minimum, it is held at the minimum
                    // and one following column fills the remaining width.
                    if (header.Column.ActualWidth <= myMinWidth)
                    {
                        SetColumnWidthAndUpdateDictionary(header.Column, myMinWidth);
                        if (columnsAfterList.Count > 0)
                        {
                            GridViewColumn cannotShrink = columnsAfterList[0];
                            foreach (GridViewColumn column in columnsAfterList)
                            {
                                var columnX = column as GridViewColumnEx;
                                // The filler is the first following GridViewColumnEx without a
                                // FixedWidth; a plain GridViewColumn is not chosen. If none
                                // qualifies, the first following column is used.
                                if (columnX != null && double.IsNaN(columnX.FixedWidth))
                                {
                                    cannotShrink = column;
                                    break;
                                }
                            }

                            double sum = 0.0;
                            foreach (GridViewColumn column in columnsAfterList)
                            {
                                if (column.Header != cannotShrink.Header)
                                {
                                    sum += column.ActualWidth;
                                }
                            }

                            // The filler width is the list view width, minus the columns before,
                            // this column, the other following columns, the scrollbar and the
                            // earlier spare space, plus the recorded change.
                            double newUnshrinkableWidth = listView.ActualWidth - totalWidthBefore - header.Column.ActualWidth - sum - scrollbarWidth - originalExtraWidthInListView + widthChangeAfterShrinking;
                            SetColumnWidthAndUpdateDictionary(cannotShrink, newUnshrinkableWidth);
                        }

                        return;
                    }

                    // Since we did not minimize the column, shrink the widths as best as possible
                    SetColumnWidthsOnDragShrink(columnsAfterList, widthChangeAfterShrinking);
                    columnWidths[header.Column] = header.Column.ActualWidth;
                    return;
                }
            }
        }

        /// <summary>
        /// Set the column widths to its best possibilities on dragging the gripper to shrink a GridViewColumn
        /// All columns after the column in a listview get resized relative to this column
        /// </summary>
        /// <param name="followingColumns">The columns following the one being resized</param>
        /// <param name="widthChange">The change in width</param>
        private static void SetColumnWidthsOnDragShrink(List<GridViewColumn> followingColumns, double widthChange)
        {
            // Get the widths of all the columns past this one
            foreach (GridViewColumn column in followingColumns)
            {
                var columnX = column as GridViewColumnEx;
                // Only the first following column that is not fixed-width takes the whole change;
                // the rest keep their widths.
                if (columnX == null || double.IsNaN(columnX.FixedWidth))
                {
                    SetColumnWidthAndUpdateDictionary(column, column.ActualWidth + widthChange);
                    break;
                }
            }
        }

        /// <summary>
        /// Set the column widths to their best possibilities on dragging the gripper to grow a GridViewColumn
        /// All columns after the column in a listview get resized relative to this column
        /// </summary>
        /// <param name="followingColumns">The columns following the one being resized</param>
        /// <param name="widthChange">The change in width</param>
        private static void SetColumnWidthsOnDragGrow(List<GridViewColumn> followingColumns, double widthChange)
        {
            // Get the widths of all the columns past this one
            foreach (GridViewColumn column in followingColumns)
            {
                double effWidth = GetEffectiveColumnWidth((GridViewColumnHeader)column.Header);
                // Followers already at their minimum, or that would fall below it, are skipped. If
                // none can give up the whole change, no column shrinks.
                if (column.ActualWidth <= effWidth)
                {
                    continue;   // On to next one
                }

                if (column.ActualWidth - widthChange < effWidth)
                {
                    continue;   // On to next one
                }

                var columnX = column as GridViewColumnEx;
                if (columnX == null || double.IsNaN(columnX.FixedWidth))
                {
                    SetColumnWidthAndUpdateDictionary(column, column.ActualWidth - widthChange);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets a column's width to the specified amount and updates the dictionary stating what the width is
        /// </summary>
        /// <param name="column">The column to set</param>
        /// <param name="amount">The amount to set the width</param>
        private static void SetColumnWidthAndUpdateDictionary(GridViewColumn column, double amount)
        {
            column.Width = amount;
            // Every width set through here is recorded, so drag and double-click handling can
            // measure change against it.
            columnWidths[column] = column.Width;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Get the GridViewColumnHeader from the thumb
        /// </summary>
        /// <param name="thumb">The thumb to get</param>
        /// <returns>The GridViewColumnHeader, null if not found</returns>
        private static GridViewColumnHeader GetGridViewHeader(Thumb thumb)
        {
            // The gripper is part of the header's template, so its TemplatedParent is the header.
            // A thumb from elsewhere gives null.
            return (thumb == null) ? null : thumb.TemplatedParent as GridViewColumnHeader;
        }

        /// <summary>
        /// Returns a header's width, with consideration to min width
        /// </summary>
        /// <param name="header">Header header to get</param>
        /// <returns>The width of the header as the width of the header or the min width, whichever is greater</returns>
        private static double GetEffectiveColumnWidth(GridViewColumnHeader header)
        {
            // A missing header gets the bare floor of 2 + 12 = 14.
            if (header == null)
            {
                return MinimunColumnWidth + SortingIconWidth;
            }

            // Get the minimum width
            double minHeaderWidth;
            if (header.DesiredSize.Width < MinimunColumnWidth)
            {
                minHeaderWidth = MinimunColumnWidth + SortingIconWidth;
            }
            else
            {
                minHeaderWidth = header.DesiredSize.Width + SortingIconWidth;
            }

            return minHeaderWidth;
        }
        #endregion

        #region Selected Items List Box
        /// <summary>
        /// Supports two-way binding to the SelectedItems list-property of a <see cref="ListBox"/>
        /// </summary>
        /// <param name="element">
        /// The <see cref="ListBox"/> to get the SelectedItems-list from
        /// </param>
        /// <returns>
        /// The selected item list
        /// </returns>
        public static IList GetSelectedItemsSource(DependencyObject element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            return (IList)element.GetValue(SelectedItemsSourceProperty);
        }

        /// <summary>
        /// Supports two-way binding to the SelectedItems list-property of a <see cref="ListBox"/>
        /// </summary>
        /// <param name="element">
        /// The <see cref="ListBox"/> to which two-way databinding to the SelectionItems list is to be established.
        /// </param>
        /// <param name="value">
        /// The new value of the SelectedItemBinding-property (the list being bound)
        /// </param>
        public static void SetSelectedItemsSource(DependencyObject element, IList value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            element.SetValue(SelectedItemsSourceProperty, value);
        }

        /// <summary>
        /// Event handler for when the SelectedItemsSource is changed.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> the property has been changed for.
        /// This should always be a <see cref="ListBox"/>, otherwise an exception is thrown.
        /// </param>
        /// <param name="e">
        /// The event arguments for the change.
        /// </param>
        private static void OnSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = d as ListBox;
            if (listBox == null)
            {
                throw new System.InvalidOperationException("The ListBoxExtension.SelectedItemsSource attached property can only be applied to ListBox controls.");
            }

            // Detaching first keeps a reassignment from subscribing twice, and a null list leaves
            // the list box detached. ListView derives from ListBox, so it is accepted.
            listBox.SelectionChanged -= OnListBoxSelectionChanged;

            if (e.NewValue != null)
            {
                ListenForChanges(listBox);
            }
        }

        /// <summary>
        /// Called to see if the selection changed
        /// </summary>
        /// <param name="listBox">
        /// The list box to listen for changes on
        /// </param>
        private static void ListenForChanges(ListBox listBox)
        {
            // Before initialization, the selection cannot be synced yet. This retries once from
            // Initialized, and the handler removes itself.
            if (!listBox.IsInitialized)
            {
                EventHandler callback = null;
                callback = (a, b) =>
                {
                    listBox.Initialized -= callback;
                    ListenForChanges(listBox);
                };

                listBox.Initialized += callback;
                return;
            }
            
            listBox.SelectionChanged += OnListBoxSelectionChanged;
            ResynchList(listBox);
        }

        /// <summary>
        /// Called when the selection changed on the list box
        /// </summary>
        /// <param name="sender">
        /// The object sender
        /// </param>
        /// <param name="e">
        /// The event arguments
        /// </param>
        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
            {
                // ResynchList clears and refills listBox.SelectedItems, and that raises this
                // event. Without this guard, the Clear would empty the bound list before
                // ResynchList reads it, and the refill would be written back into the list it came
                // from.
                bool isResynching = (bool)listBox.GetValue(IsResynchingPropertyKey.DependencyProperty);
                if (isResynching)
                {
                    return;
                }

                IList selectedItems = GetSelectedItemsSource(listBox);
                if (selectedItems != null)
                {
                    // Removals run before additions, and the Contains checks keep duplicates out
                    // of the bound list.
                    foreach (object removed in e.RemovedItems)
                    {
                        if (selectedItems.Contains(removed))
                        {
                            selectedItems.Remove(removed);
                        }
                    }

                    foreach (object added in e.AddedItems)
                    {
                        if (!selectedItems.Contains(added))
                        {
                            selectedItems.Add(added);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates and synchs the selected item being posted with the IsSelected properties of list items
        /// </summary>
        /// <param name="listBox">The list to synch with</param>
        private static void ResynchList(ListBox listBox)
        {
            if (listBox != null)
            {
                // This is set before any selection change so that OnListBoxSelectionChanged
                // ignores the events this method causes. Every exit below resets it to false.
                listBox.SetValue(IsResynchingPropertyKey, true);

                // An empty list box changes nothing, and the bound list keeps its items.
                if (!listBox.HasItems)
                {
                    listBox.SetValue(IsResynchingPropertyKey, false);
                    return;
                }

                IList selectedItems = GetSelectedItemsSource(listBox);

                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    // The selection is cleared first, so an empty bound list leaves nothing
                    // selected.
                    listBox.SelectedItem = null;
                    if (selectedItems != null)
                    {
                        if (selectedItems.Count > 1)
                        {
                            // Single mode accepts at most one bound item.
                            throw new System.InvalidOperationException("ListBox is in Single selection mode, but was given more than one selected value.");
                        }

                        if (selectedItems.Count == 1)
                        {
                            listBox.SelectedItem = selectedItems[0];
                            ListBoxItem listItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem);
                            if (listItem != null)
                            {
                                listItem.Focus();
                            }
                        }
                    }
                }
                else
                {
                    listBox.SelectedItems.Clear();
                    if (selectedItems != null)
                    {
                        // This iterates ItemsSource, or Items when the items were added directly,
                        // so the selection follows their order. Bound items that the list box does
                        // not hold are ignored.
                        foreach (object obj in listBox.ItemsSource ?? listBox.Items)
                        {
                            if (selectedItems.Contains(obj))
                            {
                                listBox.SelectedItems.Add(obj);
                                // Focus moves to each selected container in turn and stays on the
                                // last. A container that has not been generated yet is null and is
                                // skipped.
                                ListBoxItem listItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(obj);
                                if (listItem != null)
                                {
                                    listItem.Focus();
                                }
                            }
                        }
                    }
                }

                listBox.SetValue(IsResynchingPropertyKey, false);
            }
        }
        #endregion
        #endregion
    }
}
