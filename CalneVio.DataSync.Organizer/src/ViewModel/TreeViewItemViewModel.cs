// General
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;

// Project
using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
	/// <summary>
	/// View model for a node in a tree whose children can be loaded on demand. A node built with
	/// lazy loading holds one shared placeholder child. The first time IsExpanded is set, the
	/// placeholder is removed and the overridable LoadChildren fills Children, queued through
	/// Dispatcher. Expanding a node also expands every ancestor, and IsLoadingChildren reports when
	/// a load is pending.
	/// </summary>
	public class TreeViewItemViewModel : ViewModelBase
	{
		/// <summary>
		/// With lazyLoadChildren, the placeholder makes the node look expandable before any real
		/// child exists.
		/// </summary>
		protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
		{
			_parent = parent;

			_children = new ObservableCollection<TreeViewItemViewModel>();
			if (lazyLoadChildren)
			{
				_children.Add(DummyChild);
			}
		}

		private TreeViewItemViewModel()
		{
		}

		/// <summary>
		/// With async true, the override runs on a BackgroundWorker and a failure is rethrown as
		/// InvalidOperationException when the worker completes; otherwise it is queued with
		/// BeginInvoke, so the caller returns before Children changes.
		/// </summary>
		private void LoadChildren(bool async)
		{
			IsLoadingChildren = true;
			if (async)
			{
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += delegate { LoadChildren(); };
				backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
				{
					IsLoadingChildren = false;
					OnPropertyChanged("Children");
					if (e.Error != null)
					{
						throw new InvalidOperationException("Loading child items failed.", e.Error);
					}
				};
				backgroundWorker.RunWorkerAsync();
			}
			else
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
					(System.Threading.SendOrPostCallback)delegate
						{
							LoadChildren();
							IsLoadingChildren = false;
							OnPropertyChanged("Children");
						}, null);
			}
		}

		#region Data

		private readonly ObservableCollection<TreeViewItemViewModel> _children;
		private readonly TreeViewItemViewModel _parent;
		/// <summary>
		/// One placeholder instance serves every node; HasDummyChild recognises it by reference.
		/// </summary>
		private static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();
		private bool _isExpanded;
		private bool _isSelected;
		private bool _isLoadingChildren;

		#endregion // Data

		#region Properties

		public ObservableCollection<TreeViewItemViewModel> Children
		{
			get { return _children; }
		}

		public bool HasDummyChild
		{
			get
			{
				return Children.Count == 1 && Children[0] == DummyChild;
			}
		}

		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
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
					// Setting the parent's property runs this same setter, so the chain climbs to
					// the root and may lazy load each ancestor.
					_parent.IsExpanded = true;
				}

				// Lazy load the child items, if necessary.
				if (HasDummyChild)
				{
					// Removing the placeholder first leaves the override an empty collection and
					// stops later expansions from loading again.
					Children.Remove(DummyChild);
					LoadChildren(false);
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}

		}

		public bool IsLoadingChildren
		{
			get { return _isLoadingChildren; }
			private set
			{
				_isLoadingChildren = value;
				OnPropertyChanged("IsLoadingChildren");
			}
		}

		#endregion // Properties

		#region Virtual Methods

		/// <summary>
		/// Invoked when the child items need to be loaded on demand.
		/// Subclasses can override this to populate the Children collection.
		/// </summary>
		protected virtual void LoadChildren()
		{
			
		}

		#endregion // Virtual Methods

		#region Parent

		public TreeViewItemViewModel Parent
		{
			get { return _parent; }
		}

		#endregion // Parent
	}
}
