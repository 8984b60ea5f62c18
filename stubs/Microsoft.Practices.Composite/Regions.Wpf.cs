// Stand-in for Composite WPF v2's XAML side of regions (Microsoft.Practices.Composite.Presentation.Regions),
// written from the project's calls: the attached properties RegionManager.RegionName (on a ContentControl or
// ItemsControl in XAML) and RegionManager.RegionManager (on the shell), RegionManager.UpdateRegions, and the
// hosts that show a region's views. The only WPF code of the stand-in; module loading never reaches it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public partial class RegionManager
    {
        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionHosts.RegionNameProperty);
        }

        /// <summary>Makes the element the host of the named region (created when it loads or on UpdateRegions).</summary>
        public static void SetRegionName(DependencyObject element, string regionName)
        {
            element.SetValue(RegionHosts.RegionNameProperty, regionName);
        }

        public static IRegionManager GetRegionManager(DependencyObject element)
        {
            return (IRegionManager)element.GetValue(RegionHosts.RegionManagerProperty);
        }

        /// <summary>The region manager that takes the regions hosted by the element and its descendants.</summary>
        public static void SetRegionManager(DependencyObject element, IRegionManager regionManager)
        {
            element.SetValue(RegionHosts.RegionManagerProperty, regionManager);
        }

        /// <summary>Creates the regions of the hosts named so far and hands them to their region manager.</summary>
        public static void UpdateRegions()
        {
            RegionHosts.CreatePendingRegions();
        }
    }

    internal static class RegionHosts
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        private static readonly DependencyProperty RegionProperty =
            DependencyProperty.RegisterAttached("Region", typeof(IRegion), typeof(RegionHosts), new PropertyMetadata(null));

        /// <summary>Hosts whose region is not yet in a region manager.</summary>
        private static readonly List<WeakReference> s_pending = new List<WeakReference>();

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            // A host is named once; its region keeps the first name.
            if (e.NewValue == null || e.OldValue != null)
            {
                return;
            }
            s_pending.Add(new WeakReference(host));
            var element = host as FrameworkElement;
            if (element != null)
            {
                element.Loaded += OnHostLoaded;
            }
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            TryRegister((DependencyObject)sender);
        }

        public static void CreatePendingRegions()
        {
            foreach (WeakReference reference in s_pending.ToArray())
            {
                var host = reference.Target as DependencyObject;
                if (host == null)
                {
                    s_pending.Remove(reference);
                }
                else
                {
                    TryRegister(host);
                }
            }
        }

        /// <summary>
        /// Creates the host's region (filled with the views registered for its name) if it has none yet, and
        /// adds it to the region manager of the host or of its nearest ancestor that has one.
        /// </summary>
        private static void TryRegister(DependencyObject host)
        {
            WeakReference pending = s_pending.Find(r => r.Target == host);
            if (pending == null)
            {
                return;
            }
            var region = (IRegion)host.GetValue(RegionProperty);
            if (region == null)
            {
                region = CreateRegion(host, RegionManager.GetRegionName(host));
                host.SetValue(RegionProperty, region);
                RegionViewRegistry.Populate(region);
            }
            IRegionManager regionManager = FindRegionManager(host);
            if (regionManager != null)
            {
                s_pending.Remove(pending);
                var element = host as FrameworkElement;
                if (element != null)
                {
                    element.Loaded -= OnHostLoaded;
                }
                regionManager.Regions.Add(region);
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                var regionManager = (IRegionManager)element.GetValue(RegionManagerProperty);
                if (regionManager != null)
                {
                    return regionManager;
                }
                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && element is Visual)
                {
                    parent = VisualTreeHelper.GetParent(element);
                }
                element = parent;
            }
            return null;
        }

        /// <summary>
        /// A ContentControl shows the region's active view;
        /// an ItemsControl shows all its views (the items it already holds first), appended to its Items as they are added.
        /// </summary>
        private static IRegion CreateRegion(DependencyObject host, string regionName)
        {
            var contentControl = host as ContentControl;
            if (contentControl != null)
            {
                var single = new SingleActiveRegion { Name = regionName };
                single.Changed += delegate
                {
                    contentControl.Content = single.ActiveViews.Count > 0 ? single.ActiveViews[0] : null;
                };
                return single;
            }
            var itemsControl = host as ItemsControl;
            if (itemsControl != null)
            {
                var all = new AllActiveRegion { Name = regionName };
                var shown = new List<object>();
                // Items the XAML already holds become the region's first views.
                foreach (object item in itemsControl.Items)
                {
                    shown.Add(item);
                }
                foreach (object item in shown)
                {
                    all.Add(item);
                }
                all.Changed += delegate
                {
                    foreach (object view in shown.ToArray())
                    {
                        if (!all.Views.Contains(view))
                        {
                            itemsControl.Items.Remove(view);
                            shown.Remove(view);
                        }
                    }
                    foreach (object view in all.Views)
                    {
                        if (!shown.Contains(view))
                        {
                            itemsControl.Items.Add(view);
                            shown.Add(view);
                        }
                    }
                };
                return all;
            }
            throw new InvalidOperationException(string.Format("A {0} cannot host region '{1}': a region needs a ContentControl or an ItemsControl.", host.GetType().FullName, regionName));
        }
    }
}
