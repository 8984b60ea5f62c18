/*
 * Holds the main window's shown content and one flat navigation list built from ordered groups.
 * Each group keeps its own item list sorted by Order, plus an optional separator.
 * AddNavigationItem and RemoveNavigationItem keep the flat MainNavigationItems collection in step
 * with those group lists, working out positions from the sizes of lower-valued groups. For a
 * header to appear on a group's separator, SetGroupHeader must run before that group receives its
 * first item. Swapping Content deactivates the previous ApplicationContentViewModel and then
 * activates the new one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;

namespace CalneVio.Common.ViewModel
{
    public sealed class MainWindowViewModel : ViewModelBase
    {
        private object _content;
        private ObservableCollection<IMainNavigationItemViewModel> _mainNavigationItems;
        private IMainNavigationItemViewModel _currentNavigationItem;
        private object _appOverlayVisual;
        private Dictionary<MainNavigationGroup, NavigationGroupInformation> _groupItems;

        public MainWindowViewModel()
        {
            MainNavigationItems = new ObservableCollection<IMainNavigationItemViewModel>();
            // Forwards to the application-wide command, passing the argument through unchanged.
            ConfigureWirelessSync = new CommandBase(arg => ApplicationCommands.ConfigureWirelessSyncCommand.Execute(arg));
            _groupItems = new Dictionary<MainNavigationGroup, NavigationGroupInformation>();
        }

        public ICommand EnableIPModemCommand
        {
            get;
            private set;
        }

        public ICommand ConfigureWirelessSync { get; private set; }

        /// <summary>
        /// Has the routed command handler signature. It ignores sender and arguments and runs the
        /// screen refresh command with a null parameter.
        /// </summary>
        public void ExecutedRefreshShortcutCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ApplicationCommands.ScreenRefresh.Execute(null);
        }

        public object Content
        {
            get
            {
                return _content;
            }

            set
            {
                // The outgoing view model is marked inactive and notified before the field
                // changes; the incoming one is activated afterwards. Assigning the same instance
                // again deactivates it and then reactivates it. Values that are not an
                // ApplicationContentViewModel are stored without either call.
                SetOldContentInActive(_content as ApplicationContentViewModel);
                _content = value;
                SetNewContentActive(_content as ApplicationContentViewModel);
                OnPropertyChanged("Content");
            }
        }

        private void SetOldContentInActive(ApplicationContentViewModel applicationContentViewModel)
        {
            if (applicationContentViewModel != null)
            {
                applicationContentViewModel.IsContentActive = false;
                applicationContentViewModel.RaiseApplicationContentDeactivated();
            }
        }
        
        private void SetNewContentActive(ApplicationContentViewModel applicationContentViewModel)
        {
            if (applicationContentViewModel != null)
            {
                applicationContentViewModel.IsContentActive = true;
                applicationContentViewModel.RaiseApplicationContentActivated();
            }
        }

        public object AppOverlayVisual
        {
            get
            {
                return _appOverlayVisual;
            }

            set
            {
                _appOverlayVisual = value;
                OnPropertyChanged("AppOverlayVisual");
            }
        }

        /// <summary>
        /// Returns where a group starts in the flat list: the item counts, plus one per separator,
        /// of every registered group with a lower enum value. Example: group 0 has 2 items and no
        /// separator, and group 1 has 3 items and a separator; group 2 then starts at 2 + 3 + 1 =
        /// 6. The group itself and all higher groups are skipped, so dictionary order does not
        /// matter.
        /// </summary>
        private int GetGroupIndex(MainNavigationGroup group)
        {
            int groupIndex = 0;

            foreach (KeyValuePair<MainNavigationGroup, NavigationGroupInformation> groupEntry in _groupItems)
            {
                if ((int)group <= (int)groupEntry.Value.group)
                {
                    continue;
                }

                groupIndex += groupEntry.Value.items.Count;

                if (groupEntry.Value.separator != null)
                {
                    groupIndex++;
                }
            }

            return groupIndex;
        }

        /// <summary>
        /// Creates and registers an empty entry on the first lookup of a group. Even a lookup for
        /// an item that was never added, as in RemoveNavigationItem, leaves an entry behind.
        /// </summary>
        private NavigationGroupInformation GetGroupInformation(MainNavigationGroup group)
        {
            NavigationGroupInformation groupInformation;

            if (!_groupItems.TryGetValue(group, out groupInformation))
            {
                groupInformation = new NavigationGroupInformation
                    {
                        group = group
                    };

                _groupItems.Add(group, groupInformation);               
            }

            return groupInformation;
        }

        public void AddNavigationItem(IMainNavigationItemViewModel item)
        {
            // Get the group that the item belongs to.
            NavigationGroupInformation groupInformation = GetGroupInformation(item.Group);

            // Determine this group's starting index.
            int groupIndex = GetGroupIndex(item.Group);

            // If this group is still empty and does not start the list, create
            // the separator that it will display with.
            if (groupInformation.items.Count == 0 && groupIndex != 0)
            {
                // The separator is built only at this point, when the group gets its first item.
                // Header text set later does not change an existing separator, and a group that
                // starts at index 0 gets no separator at all.
                if(groupInformation.headerText != null)
                {
                    groupInformation.separator = new MainNavigationSeparator(groupInformation.headerText, 0);
                }
                else
                {
                    groupInformation.separator = new MainNavigationSeparator(0);
                }
                
                _mainNavigationItems.Insert(groupIndex,  groupInformation.separator);
            }

            // Add the item to the group.
            int relativeIndex = groupInformation.AddItem(item);

            // Insert the item in the main collection.
            if(groupInformation.separator != null)
            {
                // Account for the separator element of the group.
                _mainNavigationItems.Insert(groupIndex + relativeIndex + 1, item);
            }
            else
            {
                // The item's flat position is the group start plus its index within the group.
                // Example: a group starting at 6 with relative index 2 gives 8, or 9 when the
                // group's separator occupies position 6.
                _mainNavigationItems.Insert(groupIndex + relativeIndex, item);
            }
        }

        /// <summary>
        /// Returns without changes when the item is not in its group's list. Otherwise it removes
        /// the item from the flat list by reference.
        /// </summary>
        public void RemoveNavigationItem(IMainNavigationItemViewModel item)
        {
            // Get the group that the item belongs to.
            NavigationGroupInformation groupInformation = GetGroupInformation(item.Group);

            // Be sure the item actually exists.
            if (groupInformation.RemoveItem(item) == false)
            {
                return;
            }

            // Remove the item from the main collection now.
            _mainNavigationItems.Remove(item);

            // When the group's last item goes, its separator is removed and cleared, so the next
            // AddNavigationItem builds a fresh one with the current header text.
            if (groupInformation.items.Count == 0 && groupInformation.separator != null)
            {
                _mainNavigationItems.Remove(groupInformation.separator);
                groupInformation.separator = null;
            }
        }

        /// <summary>
        /// Only stores the text; AddNavigationItem reads it when it creates the group's separator.
        /// </summary>
        public void SetGroupHeader(MainNavigationGroup group, string text)
        {
            // Get the group that we're setting the header of.
            NavigationGroupInformation groupInformation = GetGroupInformation(group);

            // Save the text.
            groupInformation.headerText = text;
        }

        public ObservableCollection<IMainNavigationItemViewModel> MainNavigationItems
        {
            get
            {
                return _mainNavigationItems;
            }

            // Assigned only by the constructor, so the collection instance stays the same for the
            // object's lifetime.
            private set
            {
                _mainNavigationItems = value;
            }
        }

        /// <summary>
        /// Sets and notifies on every assignment, with no equality check.
        /// </summary>
        public IMainNavigationItemViewModel CurrentNavigationItem
        {
            get
            {
                return _currentNavigationItem;
            }

            set
            {
                _currentNavigationItem = value;
                OnPropertyChanged("CurrentNavigationItem");
            }
        }

        /// <summary>
        /// Selects whatever sits at position 0 of the flat list, and does nothing when the list is
        /// empty.
        /// </summary>
        public void ShowSummaryScreen()
        {
            if (_mainNavigationItems.Count > 0)
            {
                CurrentNavigationItem = MainNavigationItems[0];
            }
        }

        /// <summary>
        /// Helper class that groups together information about
        /// a navigation group.
        /// </summary>
        private class NavigationGroupInformation
        {
            /// <summary>
            /// AddItem keeps this sorted by Order, and it matches the order of the group's entries
            /// in the flat list.
            /// </summary>
            public List<IMainNavigationItemViewModel> items;
            public MainNavigationGroup group;
            public string headerText;
            /// <summary>
            /// Null while the group is empty, or when the group was first filled at position 0.
            /// </summary>
            public MainNavigationSeparator separator;

            public NavigationGroupInformation()
            {
                items = new List<IMainNavigationItemViewModel>();
            }

            /// <summary>
            /// A linear scan that moves past every item with an equal or lower Order, so items with
            /// equal orders stay in arrival order. Example: with orders [1, 3, 3, 5], adding Order
            /// 3 stops at index 3 and returns 3. The returned index is within the group, not the
            /// flat list.
            /// </summary>
            public int AddItem(IMainNavigationItemViewModel item)
            {
                int relativeIndex = 0;

                while(relativeIndex < items.Count && item.Order >= items[relativeIndex].Order)
                {
                    relativeIndex++;
                }

                items.Insert(relativeIndex, item);

                return relativeIndex;
            }

            /// <summary>
            /// Returns false when the item was not present, which tells RemoveNavigationItem to
            /// stop early.
            /// </summary>
            public bool RemoveItem(IMainNavigationItemViewModel item)
            {
                return items.Remove(item);
            }

        }
    }
}
