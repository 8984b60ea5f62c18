using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;

using Torrora.Common.Utilities.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Tray Icon Service.
    /// </summary>
    public class TrayIconService
    {
        /// <summary>
        /// Default icon resource URI; applied again whenever the state changes to Tray or Normal,
        /// which replaces any custom icon set through SetIcon.
        /// </summary>
        private const string DefaultIcon = "/CalneVio.Services.WindowState;Component/Resources/ApplicationIcon.ico";
        private readonly TrayMenuItem _closeMenuItem;
        private readonly TrayMenuItem _openMenuItem;
        private readonly TrayMenuItem _showMenuItem;
        /// <summary>
        /// Menu items are keyed by their Text, so two items with the same caption cannot coexist,
        /// and changing an item's Text after adding it leaves it under its old key.
        /// </summary>
        private readonly Dictionary<string, TrayMenuItem> _trayMenuItems = new Dictionary<string, TrayMenuItem>();
        private readonly IUnityContainer _unityContainer;
        private string _icon;
        private string _text;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="unityContainer">INjected Unity Container.</param>
        public TrayIconService(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            _icon = DefaultIcon;
            // Open and Show share OrderIndex 1. This works only because UpdateMenuItems never adds
            // both at once.
            _openMenuItem = new TrayMenuItem {OrderIndex = 1, Text = string.Format(Language.OpenTrayActionFormat, Language.ProductName)};
            _closeMenuItem = new TrayMenuItem {OrderIndex = 2, Text = Language.Close};
            _showMenuItem = new TrayMenuItem {OrderIndex = 1, Text = string.Format(Language.ShowTrayActionFormat, Language.ProductName)};
        }

        /// <summary>
        /// On Double Click Command.
        /// </summary>
        public ICommand DoubleClickCommand { get; set; }

        /// <summary>
        /// Menu Items in Tray.
        /// </summary>
        public IEnumerable<TrayMenuItem> SortedMenuItems
        {
            // The order is rebuilt on every read. Items with equal OrderIndex keep no guaranteed
            // relative order, because dictionary enumeration order is not defined.
            get { return _trayMenuItems.Values.OrderBy(menu => menu.OrderIndex); }
        }

        /// <summary>
        /// Tray Icon Resource URI.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// Open Tray Menu Item.
        /// </summary>
        public TrayMenuItem OpenMenuItem
        {
            get { return _openMenuItem; }
        }

        /// <summary>
        /// Close Tray Menu Item.
        /// </summary>
        public TrayMenuItem CloseMenuItem
        {
            get { return _closeMenuItem; }
        }

        /// <summary>
        /// Show Tray Menu Item.
        /// </summary>
        public TrayMenuItem ShowMenuItem
        {
            get { return _showMenuItem; }
        }

        /// <summary>
        /// Tray Icon Title Text.
        /// </summary>
        public string Text
        {
            get { return _text; }

            set
            {
                _text = value;
                // The tooltip text is stored before TextChanged is raised, so handlers can read
                // the new value.
                Eventer.Raise(this, TextChanged);
            }
        }

        /// <summary>
        /// Fires when tray icon changes.
        /// </summary>
        public event EventHandler IconChanged;

        /// <summary>
        /// Fires when Menu Items collection is changed.
        /// </summary>
        public event EventHandler MenuItemsChanged;

        /// <summary>
        /// Fires when Icon Text is changed.
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// Sets icon and tooltip text.
        /// </summary>
        /// <param name="iconUri">Icon Resource URI.</param>
        /// <param name="tooltipText">Tooltip Text.</param>
        public void SetIcon(string iconUri, string tooltipText)
        {
            _icon = iconUri;
            // Setting Text raises TextChanged before IconChanged, so listeners see two
            // notifications for one call.
            Text = tooltipText;
            Eventer.Raise(this, IconChanged);
        }

        /// <summary>
        /// Adds menu items to the collection. Ignores duplicates (by name).
        /// </summary>
        /// <param name="menuItems">Arguments array of <see cref="TrayMenuItem"/>.</param>
        public void AddMenuItems(params TrayMenuItem[] menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                // Duplicate captions are skipped silently. The first item added with a given Text
                // wins, and later items with that Text are dropped.
                if (!_trayMenuItems.ContainsKey(menuItem.Text))
                {
                    _trayMenuItems.Add(menuItem.Text, menuItem);
                }
            }

            // MenuItemsChanged is raised even when nothing was added, for example for an empty
            // array or all duplicates.
            Eventer.Raise(this, MenuItemsChanged);
        }

        /// <summary>
        /// Removes menu items from the collection.
        /// </summary>
        /// <param name="menuItems">Arguments array of <see cref="TrayMenuItem"/>.</param>
        public void RemoveMenuItems(params TrayMenuItem[] menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                // Removal is by Text, so any item with the same caption is removed, not only this
                // instance. Missing keys are ignored.
                _trayMenuItems.Remove(menuItem.Text);
            }

            Eventer.Raise(this, MenuItemsChanged);
        }

        /// <summary>
        /// Updates Icon and Menu Items based on requested <see cref="DesktopWindowState"/>.
        /// </summary>
        /// <param name="state">Desktop Window State.</param>
        public void UpdateMenuItems(DesktopWindowState state)
        {
            // The standard items are removed first, so only the set for the new state remains.
            // Items added by other callers with different captions are kept.
            ClearStandardMenuItems();

            switch (state)
            {
                case DesktopWindowState.Close:
                    AddMenuItems(_openMenuItem);
                    break;
                case DesktopWindowState.Tray:
                    AddMenuItems(_showMenuItem, _closeMenuItem);
                    SetIcon(DefaultIcon, Language.ProductName);
                    // The balloon title is _text, which SetIcon on the previous line has just set
                    // to the product name.
                    ShowBalloon(_text, Language.___TrayIconMinimizedMessage);
                    break;
                case DesktopWindowState.Normal:
                    SetIcon(DefaultIcon, Language.ProductName);
                    // Normal adds no standard items. Raising MenuItemsChanged here lets listeners
                    // drop the items that ClearStandardMenuItems removed.
                    Eventer.Raise(this, MenuItemsChanged);
                    break;
            }
        }

        /// <summary>
        /// Shows balloon with specified header and message.
        /// </summary>
        /// <param name="header">Balloon header.</param>
        /// <param name="message">Message to display.</param>
        public void ShowBalloon(string header, string message)
        {
            var request = new BalloonDisplayRequest
            {
                Title = header,
                Message = message
            };

            // The event aggregator is resolved on each call rather than at construction.
            var eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<BalloonDisplayRequestEvent>().Publish(request);
        }

        /// <summary>
        /// Shows balloon with custom content.
        /// </summary>
        /// <param name="customBalloon">Custom Balloon View Model.</param>
        public void ShowBalloon(ViewModelBase customBalloon)
        {
            var request = new BalloonDisplayRequest
            {
                CustomBalloon = customBalloon
            };

            var eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<BalloonDisplayRequestEvent>().Publish(request);
        }

        private void ClearStandardMenuItems()
        {
            // Removal is by caption; Open and Show items are removed even though at most one is
            // present.
            _trayMenuItems.Remove(_openMenuItem.Text);
            _trayMenuItems.Remove(_closeMenuItem.Text);
            _trayMenuItems.Remove(_showMenuItem.Text);
        }
    }
}
