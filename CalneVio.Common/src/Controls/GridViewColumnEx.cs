using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// This derived class exposes the collection of sort descriptions based on a specified sort
    /// field as well as exposes a number of additional properties like the fixed width.
    /// </summary>
    public class GridViewColumnEx : GridViewColumn
    {
        /// <summary>
        /// This default collection is a single instance shared by every column. The constructor
        /// gives each column its own collection so that sorts do not leak between columns.
        /// </summary>
        public static readonly DependencyPropertyKey SortDescriptionsKey =
            DependencyProperty.RegisterReadOnly("SortDescriptions", typeof (SortDescriptionCollection),
            typeof (GridViewColumnEx),
            new FrameworkPropertyMetadata(new SortDescriptionCollection()));

        public static readonly DependencyProperty SortDescriptionsProperty = SortDescriptionsKey.DependencyProperty;
        /// <summary>
        /// This is an attached property, so it can be set on any DependencyObject. With no metadata
        /// it reads null until set.
        /// </summary>
        public static readonly DependencyProperty CustomSortProperty = DependencyProperty.RegisterAttached("CustomSort", typeof (ColumnComparer), typeof (GridViewColumnEx), null);
        /// <summary>
        /// NaN means no fixed width. Any value above 0 pins Width, so FixedWidth 120 forces Width
        /// to 120 whatever the user drags. Values of 0 or below, or NaN, leave Width as set.
        /// </summary>
        public static readonly DependencyProperty FixedWidthProperty =
            DependencyProperty.Register("FixedWidth", typeof (double), typeof (GridViewColumnEx),
            new FrameworkPropertyMetadata(Double.NaN, (OnFixedWidthChanged)));
        public static readonly DependencyProperty ShowAdornerProperty = DependencyProperty.Register("ShowAdornerProperty", typeof (bool), typeof (GridViewColumnEx), new UIPropertyMetadata(true));

        private static FrameworkPropertyMetadata __widthPropertyMetadata;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridViewColumnEx"/> class.
        /// </summary>
        public GridViewColumnEx()
        {
            // OverrideMetadata may be called only once per type, so the static field makes later
            // constructors skip it.
            if (__widthPropertyMetadata == null)
            {
                __widthPropertyMetadata = new FrameworkPropertyMetadata(null, OnCoerceWidth);
                WidthProperty.OverrideMetadata(typeof(GridViewColumnEx), __widthPropertyMetadata);
            }
            SetValue(SortDescriptionsKey, new SortDescriptionCollection());
        }

        /// <summary>
        /// Gets or sets the width of the fixed.
        /// </summary>
        /// <value>The width of the fixed.</value>
        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }
        
        /// <summary>
        /// Sets the sort descriptions.
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="value">The value.</param>
        public static void SetSortDescriptions(DependencyObject d, SortDescriptionCollection value)
        {
            d.SetValue(SortDescriptionsKey, value);
        }

        /// <summary>
        /// Gets the sort descriptions.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public static SortDescriptionCollection GetSortDescriptions(DependencyObject obj)
        {
            return (SortDescriptionCollection) obj.GetValue(SortDescriptionsProperty);   
        }

        /// <summary>
        /// Sets the custom sort.
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="value">The value.</param>
        public static void SetCustomSort(DependencyObject d, ColumnComparer value)
        {
            d.SetValue(CustomSortProperty, value);
        }

        /// <summary>
        /// Gets the custom sort.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public static ColumnComparer GetCustomSort(DependencyObject obj)
        {
            return (ColumnComparer)obj.GetValue(CustomSortProperty);
        }

        /// <summary>
        /// Called when [fixed width changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnFixedWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GridViewColumnEx columnEx = sender as GridViewColumnEx;
            if (columnEx != null)
            {
                // Width is coerced again so a new FixedWidth applies at once. Clearing FixedWidth
                // lets Width return to its base value.
                columnEx.CoerceValue(WidthProperty);
            }
        }

        /// <summary>
        /// Called when [coerce width].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="baseValue">The base value.</param>
        /// <returns></returns>
        private object OnCoerceWidth(DependencyObject sender, object baseValue)
        {
            // The callback is bound to the first constructed column but serves every column, so it
            // reads from sender rather than this.
            GridViewColumnEx columnEx = sender as GridViewColumnEx;
            if (columnEx != null && columnEx.FixedWidth > 0)
            {
                return columnEx.FixedWidth;
            }
            return baseValue;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the adorner is shown.
        /// </summary>
        /// <value><c>true</c> if the adorner is shown; otherwise, <c>false</c>.</value>
        public bool ShowAdorner
        {
            get { return (bool)GetValue(ShowAdornerProperty); }
            set { SetValue(ShowAdornerProperty, value); }
        }
    }
}
