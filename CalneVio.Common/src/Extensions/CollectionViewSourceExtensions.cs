/*
 * Debounces refreshes of collection views. When the attached Refresh value changes on a ListBox or
 * CollectionViewSourcePlus, the target is queued in a static set and a shared 300 ms
 * DispatcherTimer is restarted. When the timer ticks, each queued view is refreshed once, filter
 * counts are published, the queues are cleared and the timer stops. Because the timer and sets are
 * static, all targets in the application share one debounce window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using CalneVio.Common.Controls;

namespace CalneVio.Common.Extensions
{
    public class CollectionViewSourceExtensions
    {
        private static readonly DispatcherTimer __dispatcherTimer;
        /// <summary>
        /// A HashSet keeps a target queued once, however many changes arrive within the window.
        /// </summary>
        private static readonly HashSet<ListBox> __listBoxesToRefresh;
        private static readonly HashSet<CollectionViewSource> __collectionViewSourceToRefresh;
        public static readonly DependencyProperty Refresh;
        public static readonly DependencyProperty FilteredItemsCountProperty;

        public static void SetFilteredItemsCount(UIElement element, int value)
        {
            element.SetValue(FilteredItemsCountProperty, value);
        }

        public static int GetFilteredItemsCount(UIElement element)
        {
            return (int)element.GetValue(FilteredItemsCountProperty);
        }

        static CollectionViewSourceExtensions()
        {
            Refresh = DependencyProperty.RegisterAttached("Refresh",
                                                          typeof(object),
                                                          typeof(CollectionViewSourceExtensions),
                                                          new PropertyMetadata(null, CollectionViewSourceRefreshed));

            // Binds two-way by default, so a view model bound to it receives the count that the
            // timer writes.
            FilteredItemsCountProperty = DependencyProperty.RegisterAttached("FilteredItemsCount",
                                                       typeof(int),
                                                       typeof(CollectionViewSourceExtensions),
                                                       new FrameworkPropertyMetadata(0,
                                                                                     FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            __dispatcherTimer = new DispatcherTimer();
            __dispatcherTimer.Tick += OnTimerTick;
            __dispatcherTimer.Interval = System.TimeSpan.FromMilliseconds(300d);
            __listBoxesToRefresh = new HashSet<ListBox>();
            __collectionViewSourceToRefresh = new HashSet<CollectionViewSource>();
        }

        private static void OnTimerTick(object sender, System.EventArgs e)
        {
            foreach (ListBox listBox in __listBoxesToRefresh)
            {
                // The default view of the ListBox's ItemsSource is used; a null ItemsSource yields
                // no view and the box is skipped.
                var col = CollectionViewSource.GetDefaultView(listBox.ItemsSource);

                if (col != null)
                {
                    col.Refresh();
                    // Stores the number of items hidden by the filter: 10 source items with 7
                    // passing gives 3.
                    SetFilteredItemsCount(listBox, col.SourceCollection.Cast<object>().Count() - col.Cast<object>().Count());
                }
            }
            foreach (CollectionViewSource collectionViewSource in __collectionViewSourceToRefresh)
            {
                collectionViewSource.View.Refresh();

                var viewSourcePlus = collectionViewSource as CollectionViewSourcePlus;

                if (viewSourcePlus != null)
                {
                    // Unlike the ListBox case, FilterCount here is the number of items that pass
                    // the filter, not the number hidden.
                    int value = viewSourcePlus.View.Cast<object>().Count();
                    viewSourcePlus.FilterCount = value;
                }
            }

            // Clearing and stopping here means the next Refresh change starts a fresh window.
            __listBoxesToRefresh.Clear();
            __collectionViewSourceToRefresh.Clear();
            __dispatcherTimer.Stop();
        }

        public static void SetRefresh(DependencyObject d, object val)
        {
            d.SetValue(Refresh, val);
        }

        public static object GetRefresh(DependencyObject d)
        {
            return d.GetValue(Refresh);
        }

        private static void CollectionViewSourceRefreshed(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var cvsp = source as CollectionViewSourcePlus;
            if (cvsp != null)
            {
                if (e.NewValue != null)
                {
                    // A null new value was already skipped, so Equals is safe to call here; an
                    // unchanged value still queues when IsRefreshRequired is set.
                    bool hasChanged = !e.NewValue.Equals(e.OldValue);

                    if (hasChanged || cvsp.IsRefreshRequired)
                    {
                        // Stopping before Start resets the interval, so a burst of changes
                        // refreshes only 300 ms after the last one.
                        __dispatcherTimer.Stop();
                        __collectionViewSourceToRefresh.Add(cvsp);
                        __dispatcherTimer.Start();
                    }
                }
            }
            else
            {
                var listBox = source as ListBox;
                if (listBox != null)
                {
                    if (e.NewValue != null)
                    {
                        // ListBoxes have no IsRefreshRequired override and queue only when the
                        // value actually differs.
                        bool hasChanged = !e.NewValue.Equals(e.OldValue);

                        if (hasChanged)
                        {
                            __dispatcherTimer.Stop();
                            __listBoxesToRefresh.Add(listBox);
                            __dispatcherTimer.Start();
                        }
                    }
                }
            }
        }
    }
}
