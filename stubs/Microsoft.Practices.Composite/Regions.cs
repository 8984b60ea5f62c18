// Stand-in for the Composite WPF v2 region manager (Microsoft.Practices.Composite.Regions and
// .Presentation.Regions), written from the project's calls: named regions holding views.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegion
    {
        string Name { get; set; }
        IList<object> Views { get; }
        IList<object> ActiveViews { get; }
        void Add(object view);
        void Remove(object view);
        void Activate(object view);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
        bool Remove(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    using Microsoft.Practices.Composite.Regions;

    /// <summary>A named region: its views, and the ones shown.</summary>
    public class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();
        private readonly List<object> _activeViews = new List<object>();

        public string Name { get; set; }

        public IList<object> Views { get { return _views.AsReadOnly(); } }

        public IList<object> ActiveViews { get { return _activeViews.AsReadOnly(); } }

        public void Add(object view)
        {
            if (_views.Contains(view))
            {
                throw new InvalidOperationException("The view is already in the region.");
            }
            _views.Add(view);
        }

        public void Remove(object view)
        {
            if (!_views.Remove(view))
            {
                throw new ArgumentException("The view is not in the region.");
            }
            _activeViews.Remove(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("The view is not in the region.");
            }
            if (!_activeViews.Contains(view))
            {
                _activeViews.Add(view);
            }
        }
    }

    public class RegionManager : IRegionManager
    {
        private readonly RegionCollection _regions = new RegionCollection();

        public IRegionCollection Regions { get { return _regions; } }

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> _byName = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get
                {
                    lock (_byName)
                    {
                        IRegion region;
                        if (!_byName.TryGetValue(regionName, out region))
                        {
                            throw new KeyNotFoundException(string.Format("The region '{0}' is not in the region manager.", regionName));
                        }
                        return region;
                    }
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                lock (_byName)
                {
                    return _byName.ContainsKey(regionName);
                }
            }

            public void Add(IRegion region)
            {
                lock (_byName)
                {
                    if (_byName.ContainsKey(region.Name))
                    {
                        throw new ArgumentException(string.Format("A region named '{0}' is already registered.", region.Name));
                    }
                    _byName.Add(region.Name, region);
                }
            }

            public bool Remove(string regionName)
            {
                lock (_byName)
                {
                    return _byName.Remove(regionName);
                }
            }
        }
    }
}
