/*
 * Keeps one flat, bindable list of navigation items ordered by group and, within each group, by
 * each item's Order. Each group's sorted items, header text and separator are held in a record
 * looked up by group. When an item is added, its position in the flat list is the count of entries
 * in every earlier group plus its index inside its own group. The current item setter keeps
 * IsSelected true on the selected item only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Collection;
using CalneVio.Common.Constants;
using CalneVio.Common.View;

namespace CalneVio.Common.ViewModel
{
	public sealed class ContentNavigationViewModel : ViewModelBase
	{
        /// <summary>
        /// Per-group record: its items in ascending Order, the group key, header text and an
        /// optional separator that takes one slot in the flat list.
        /// </summary>
        private class NavigationGroupInformation
        {
            public List<IMainNavigationItemViewModel>   items ;
            public MainNavigationGroup                  group;
            public string                               headerText;
            public MainNavigationSeparator              separator;
            
            public NavigationGroupInformation()
            {
                items = new List<IMainNavigationItemViewModel>();
            }

            /// <summary>
            /// Inserts after every item whose Order is less than or equal to the new one, so equal
            /// orders keep the order they were added in. With orders 1, 3, 3, 5 and a new 3, the
            /// loop stops at index 3 and the item lands before the 5.
            /// </summary>
            public int AddItem(IMainNavigationItemViewModel item)
            {
                int index = 0;
                while (index < items.Count && item.Order >= items[index].Order)
                {
                    index++;
                }

                items.Insert(index, item);
                return index;
            }

            public bool RemoveItem(IMainNavigationItemViewModel item)
            {
                return items.Remove(item);
            }
        };

        private ObservableCollection<IMainNavigationItemViewModel> _mainNavigationItems;

		private IMainNavigationItemViewModel _currentNavigationItem;

        private Dictionary<MainNavigationGroup, NavigationGroupInformation> _groupItems;

        public ContentNavigationViewModel()
		{
            MainNavigationItems = new ObservableCollection<IMainNavigationItemViewModel>();
            _groupItems = new Dictionary<MainNavigationGroup, NavigationGroupInformation>();

			ViewSource = new ContentNavigationView(this);
		}

        private int GetGroupIndex(MainNavigationGroup group)
        {
            // Sums the items of every group that sorts before the given one, plus one slot for
            // each of those groups that has a separator. Groups A (2 items, no separator) and B (3
            // items with separator) before C give 2 + 3 + 1 = 6. The group itself compares equal
            // and is left out.
            int result = 0;
            foreach (var enumerator in _groupItems)
            {
                if (group.CompareTo(enumerator.Value.group) > 0)
                {
                    result += enumerator.Value.items.Count;
                    if (enumerator.Value.separator != null)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        private NavigationGroupInformation GetGroupInformation(MainNavigationGroup group)
        {
            NavigationGroupInformation info;
            // Creates and stores an empty record for a group seen for the first time, so lookups
            // never return null.
            if (!_groupItems.TryGetValue(group, out info))
            {
                info = new NavigationGroupInformation();
                info.group = group;

                _groupItems.Add(group, info);
            }
            return info;
        }

        public void AddNavigationItem(IMainNavigationItemViewModel item)
        {
            NavigationGroupInformation info = GetGroupInformation(item.Group);

            // Computed before the item is added to its group; the group's own count is not part of
            // this value anyway.
            int groupIndex = GetGroupIndex(item.Group);
            int itemIndex = info.AddItem(item);

            if (info.separator != null)
            {
                // When the group has a separator it sits at the head of the group's block, so its
                // items start one slot later. With a group offset of 6 and in-group index 1, the
                // item goes to 8 with a separator and to 7 without.
                _mainNavigationItems.Insert(groupIndex + itemIndex + 1, item);
            }
            else
            {
                _mainNavigationItems.Insert(groupIndex + itemIndex, item);
            }
        }

        public void RemoveNavigationItem(IMainNavigationItemViewModel item)
        {
            // Looking up the group also creates an empty record when none exists yet.
            NavigationGroupInformation info = GetGroupInformation(item.Group);

            if (!info.RemoveItem(item))
            {
                // Items not found in their group's list are left alone and the flat list is not
                // touched.
                return;
            }

            _mainNavigationItems.Remove(item);

            // Once a group is empty its separator is removed too, so no separator stands alone in
            // the list.
            if (info.items.Count == 0 && info.separator != null)
            {
                _mainNavigationItems.Remove(info.separator);
                info.separator = null;
            }
        }

        public void SetGroupHeader(MainNavigationGroup group, string text)
        {
            NavigationGroupInformation info = GetGroupInformation(group);
            // Only stores the text; nothing in the flat list changes.
            info.headerText = text;
        }

		#region Bindable Properties
		
        public ObservableCollection<IMainNavigationItemViewModel> MainNavigationItems 
		{ 
			get
			{
                return _mainNavigationItems;
			}
			private set 
			{
				_mainNavigationItems = value;
			}
		}

		public IMainNavigationItemViewModel CurrentNavigationItem
		{ 
			get
			{
				return _currentNavigationItem;
			}
			set 
			{
                // Setting the same item again does nothing and raises no notification.
                if (_currentNavigationItem == value)
                {
                    return;
                }

                if (_currentNavigationItem != null)
                {
                    // Clears the old item's selection before marking the new one, so at most one
                    // item reports IsSelected through this setter.
                    _currentNavigationItem.IsSelected = false;
                }

				_currentNavigationItem = value;

                if (_currentNavigationItem != null)
                {
                    _currentNavigationItem.IsSelected = true;
                }

                OnPropertyChanged("CurrentNavigationItem");
			}
        }

        #endregion

        public void ShowSummaryScreen()
        {
            if ( _mainNavigationItems.Count > 0)
            {
                // Clearing first means the first item is deselected and selected again, and
                // notifications are raised, even if it was already current.
                CurrentNavigationItem = null;
                CurrentNavigationItem = _mainNavigationItems[0];
            }
        }

        public void ClearNavigationItem()
        {
            // With an empty list the current item is left as it is.
            if (_mainNavigationItems.Count > 0)
            {
                CurrentNavigationItem = null;
            }
        }
    }
}
