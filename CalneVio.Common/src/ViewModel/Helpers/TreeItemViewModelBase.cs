using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CalneVio.Common.ViewModel.Helpers
{
    #region TreeItemViewModelBase

    // TreeItemViewModelBase is the base class for any item in our tree.
    // It defines the common properties shared by all the items, plus the two-way 
    // "tree geometry" relationships that the items maintain with one another
    //
    // A major design pattern exercised here is "defer loading", which is based
    // on the simple idea that each item will only load the minimal amount of data
    // it needs to load in order to be useful, and no more.  As needed, it will load
    // more data.
    public class TreeItemViewModelBase : ViewModelBase
    {
        private ObservableCollection<TreeItemViewModelBase> _children;
        private TreeItemViewModelBase _parent;

        private bool _isSelected;
        private bool _isExpanded;


        /// <summary>
        /// Built with deferLoading false, so the placeholder has no children of its own.
        /// </summary>
        static readonly TreeItemViewModelBase __placeHolder = new TreeItemViewModelBase(null, false);
        
        // This is also used to create the placeholder instance.
        protected TreeItemViewModelBase(TreeItemViewModelBase parent, bool deferLoading)
        {
            _children = new ObservableCollection<TreeItemViewModelBase>();
            _parent = parent;
            if (deferLoading)
            {
                // The placeholder makes the tree show an expander before any real children exist.
                _children.Add(__placeHolder);
            }
        }

        #region Protected Methods

        // Child classes can override this method to provide the logic used to load item children
        protected virtual void LoadChildren()
        {
        }

        #endregion // Protected Methods

        #region Public Properties

        public ObservableCollection<TreeItemViewModelBase> Children
        {
            get { return this._children; }
        }

        public TreeItemViewModelBase Parent
        {
            get { return _parent; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            // The propagation and load checks below run on every assignment, including setting
            // false or setting the current value.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                {
                    // Each ancestor's setter repeats this, so expanding a deep node expands the
                    // whole chain and triggers each ancestor's load check.
                    _parent.IsExpanded = true;
                }

                // Lazy load the child items, if necessary, when we are expanded.  The check below keeps us from
                // reloading the children on subsequent expansions.  We don't support refresh anyway.
                if (AreChildrenLoaded)
                {
                    // The placeholder is removed before LoadChildren, so loaded children are added
                    // to an empty collection.
                    Children.Remove(__placeHolder);
                    LoadChildren();
                }
            }
        }

        public bool AreChildrenLoaded
        {
            get { return Children.Count == 1 && Children[0] == __placeHolder; }
        }

        #endregion // Public Properties
    }

    #endregion // TreeItemViewModelBase
}
