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
        void Deactivate(object view);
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

        /// <summary>
        /// Name can be set to any value and changed at any time in this stub, unlike Composite WPF,
        /// whose Region throws InvalidOperationException when a name already set is changed.
        /// </summary>
        public string Name { get; set; }

        public IList<object> Views { get { return _views.AsReadOnly(); } }

        public IList<object> ActiveViews { get { return _activeViews.AsReadOnly(); } }

        /// <summary>Raised after the views or the active views changed (the XAML host follows it).</summary>
        internal event EventHandler Changed;

        public virtual void Add(object view)
        {
            if (_views.Contains(view))
            {
                throw new InvalidOperationException("The view is already in the region.");
            }
            _views.Add(view);
            OnChanged();
        }

        public virtual void Remove(object view)
        {
            if (!_views.Remove(view))
            {
                throw new ArgumentException("The view is not in the region.");
            }
            _activeViews.Remove(view);
            OnChanged();
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("The view is not in the region.");
            }
            if (!_activeViews.Contains(view))
            {
                _activeViews.Add(view);
                OnChanged();
            }
        }

        public virtual void Deactivate(object view)
        {
            if (_activeViews.Remove(view))
            {
                OnChanged();
            }
        }

        private void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A region whose views are all shown: a view is active from the moment it is added.</summary>
    internal class AllActiveRegion : Region
    {
        public override void Add(object view)
        {
            base.Add(view);
            base.Activate(view);
        }

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("A view of a region that shows all its views cannot be deactivated.");
        }
    }

    /// <summary>
    /// A region that shows one view: activating a view deactivates the one shown before; a view added while
    /// none is active, or the first view left when the active one is removed, becomes active.
    /// </summary>
    internal class SingleActiveRegion : Region
    {
        /// <summary>
        /// This region activates the first view added, and on Remove the first view left, by
        /// itself; in Composite WPF the SingleActiveRegion class does not do this, and the content
        /// control region adapter activates views that way.
        /// </summary>
        public override void Add(object view)
        {
            base.Add(view);
            if (ActiveViews.Count == 0)
            {
                Activate(view);
            }
        }

        public override void Remove(object view)
        {
            base.Remove(view);
            if (ActiveViews.Count == 0 && Views.Count > 0)
            {
                Activate(Views[0]);
            }
        }

        public override void Activate(object view)
        {
            foreach (object active in new List<object>(ActiveViews))
            {
                if (!Equals(active, view))
                {
                    Deactivate(active);
                }
            }
            base.Activate(view);
        }
    }

    /// <summary>The named regions of a window (the XAML side is in Regions.Wpf.cs).</summary>
    public partial class RegionManager : IRegionManager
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

            /// <summary>
            /// A region whose Name is null ends here in the ArgumentNullException of Dictionary,
            /// unlike Composite WPF, which checks the name first and throws
            /// InvalidOperationException.
            /// </summary>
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
