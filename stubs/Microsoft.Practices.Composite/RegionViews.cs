// Stand-in for Composite WPF v2's view registration (RegionManagerExtensions.RegisterViewWithRegion and the
// region view registry), written from the project's calls: a view registered for a region name is built into
// every region of that name that a XAML host creates, now or later. Touches no WPF type.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Regions
{
    public static class RegionManagerExtensions
    {
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            RegionViewRegistry.Register(regionName, getContentDelegate);
            return regionManager;
        }
    }

    /// <summary>The views registered by region name, and the regions they are built into.</summary>
    internal static class RegionViewRegistry
    {
        private static readonly List<KeyValuePair<string, Func<object>>> s_contents = new List<KeyValuePair<string, Func<object>>>();
        private static readonly List<WeakReference> s_regions = new List<WeakReference>();

        public static void Register(string regionName, Func<object> getContentDelegate)
        {
            List<IRegion> regions;
            lock (s_contents)
            {
                s_contents.Add(new KeyValuePair<string, Func<object>>(regionName, getContentDelegate));
                s_regions.RemoveAll(r => !r.IsAlive);
                regions = new List<IRegion>();
                foreach (WeakReference reference in s_regions)
                {
                    var region = reference.Target as IRegion;
                    if (region != null && region.Name == regionName)
                    {
                        regions.Add(region);
                    }
                }
            }
            foreach (IRegion region in regions)
            {
                region.Add(getContentDelegate());
            }
        }

        /// <summary>Fills a new region with the views registered for its name and keeps it for later registrations.</summary>
        public static void Populate(IRegion region)
        {
            var contents = new List<Func<object>>();
            lock (s_contents)
            {
                foreach (KeyValuePair<string, Func<object>> content in s_contents)
                {
                    if (content.Key == region.Name)
                    {
                        contents.Add(content.Value);
                    }
                }
                s_regions.Add(new WeakReference(region));
            }
            foreach (Func<object> getContent in contents)
            {
                region.Add(getContent());
            }
        }
    }
}
