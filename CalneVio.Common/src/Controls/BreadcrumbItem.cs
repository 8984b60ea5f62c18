using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Represents an individual item in a <see cref="Breadcrumb"/> control. 
    /// Inherits from <see cref="Button"/> and can be thought of as a Button with a splitter that will invoke a drop down menu.
    /// </summary>
    [TemplatePart(Name = "PART_CHILDLIST_MENU", Type = typeof(ContextMenu))]
    [TemplatePart(Name = "PART_CHILDLIST_BUTTON", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_NAVIGATION_BUTTON", Type = typeof(Button))]
    public class BreadcrumbItem : Button
    {
        #region Properties

        /// <summary>
        /// Template parts stay null when the template does not supply them.
        /// </summary>
        private Button NavigationButton { get; set; }

        private ToggleButton ChildListButton { get; set; }

        private ContextMenu ChildListMenu { get; set; }
        #endregion Properties

        #region Construction

        /// <summary>
        /// Registers the default style of a BreadcrumbItem.
        /// </summary>
        static BreadcrumbItem()
        {
            // Makes the default style keyed by BreadcrumbItem apply instead of Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BreadcrumbItem), 
                new FrameworkPropertyMetadata(typeof(BreadcrumbItem)));
        }

        /// <summary>
        /// Invoked for when a new template is applied. 
        /// Child menu items are retrieved here and are sunscribed to.
        /// <see cref="FrameworkElement.OnApplyTemplate"/>
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // use template to pick up the references to the navigation button, the drop down button and the menu. if there is no template, remember as null.
            // stop listening for events on the current parts, then start listen to the events.

            UnsubscribeFromEvents();

            // Handlers were removed from the previous template's parts first. Otherwise the old
            // parts would keep calling into this item.
            NavigationButton = GetTemplateChild("PART_NAVIGATION_BUTTON") as Button;
            ChildListButton = GetTemplateChild("PART_CHILDLIST_BUTTON") as ToggleButton;
            ChildListMenu = GetTemplateChild("PART_CHILDLIST_MENU") as ContextMenu;

            SubscribeToEvents();
        }

        /// <summary>
        /// Creates a new instance of <see cref="BreadCrumbItemAutomationPeer"/>
        /// <see cref="UIElement.OnCreateAutomationPeer"/>
        /// </summary>
        /// <returns>Creates a <see cref="BreadCrumbItemAutomationPeer"/>. Will not return null.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BreadCrumbItemAutomationPeer(this);
        }
        #endregion Construction

        /// <summary>
        /// Invoked when KeyDown is routed via the input manager.
        /// <see cref="IInputElement.KeyDown"/>
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Down opens the child menu when it is closed. It is marked handled so the button does
            // not process it.
            if (e.Key == Key.Down && ChildListMenu != null && !ChildListMenu.IsOpen)
            {
                e.Handled = true;
                OpenChildListMenu();
            }

            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                // Space and Return run the navigation command with the navigation button's
                // DataContext. They are not marked handled, so base button handling still runs.
                if (NavigationButton != null && NavigationButton.Command != null && NavigationButton.Command.CanExecute(NavigationButton.DataContext))
                    NavigationButton.Command.Execute(NavigationButton.DataContext);
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Toggling the button and closing the menu raise each other's events. This flag stops that
        /// loop.
        /// </summary>
        private bool _reenterentMenuFlag;

        /// <summary>
        /// Handles the event raised when the drop down button is clicked.
        /// </summary>
        /// <param name="sender">Who sent the message.</param>
        /// <param name="e">The event has occured on the drop down button.</param>
        private void OnChildListButtonToggled(object sender, RoutedEventArgs e)
        {
            if (_reenterentMenuFlag) return;

            _reenterentMenuFlag = true;

            // Open the menu if it exists. Otherwise close it.
            if (ChildListMenu != null)
            {
                // IsChecked is nullable, and only true opens the menu.
                if (ChildListButton.IsChecked != null && ChildListButton.IsChecked.Value)
                {
                    OpenChildListMenu();
                }
                else
                {
                    ChildListMenu.IsOpen = false;
                }
            }

            _reenterentMenuFlag = false;
        }

        /// <summary>
        /// Open the child list menu, sets placement on the control and populates the data context.
        /// </summary>
        private void OpenChildListMenu()
        {
            // Placement and data context are set before opening, so the menu appears below this
            // item and binds to the same data.
            ChildListMenu.Placement = PlacementMode.Bottom;
            ChildListMenu.PlacementTarget = this;
            ChildListMenu.DataContext = DataContext;
            ChildListMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles the event raised when the drop down is opened.
        /// </summary>
        /// <param name="sender">Who sent the message.</param>
        /// <param name="e">The event has occured on the drop down popup.</param>
        private void OnChildListMenuOpened(object sender, RoutedEventArgs e)
        {
            // Move focus into the menu.
            if (ChildListMenu.Items.Count > 0)
            {
                // Focus moves to the first item so keyboard navigation starts inside the menu. The
                // container may not be generated yet, hence the null check.
                MenuItem item = ChildListMenu.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (item != null) item.Focus();
            }
        }

        /// <summary>
        /// Handles the event raised when the drop down is closed.
        /// </summary>
        /// <param name="sender">Who sent the message.</param>
        /// <param name="e">The event has occured on the drop down popup.</param>
        private void OnChildListMenuClosed(object sender, RoutedEventArgs e)
        {
            // Skipped when the toggle handler closed the menu itself.
            if (_reenterentMenuFlag) return;

            // Event from the menu closing should alter the drop down button IsChecked property.
            _reenterentMenuFlag = true;
            if (ChildListButton != null)
            {
                // The menu may close without the button, e.g. a click outside. Unchecking keeps
                // the next click opening it.
                ChildListButton.IsChecked = false;
            }
            _reenterentMenuFlag = false;
        }

        /// <summary>
        /// Handles the event raised when the drop down button visibility is changed.
        /// </summary>
        /// <param name="sender">Who sent the message.</param>
        /// <param name="e">The event has occured on the drop down button dp.</param>
        private void OnChildListButtonVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the drop-down button also closes its menu.
            if (ChildListMenu != null && ChildListMenu.IsOpen)
            {
                ChildListMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Sets the BreadcrumbItem to monitor events for the menu and drop down button.
        /// </summary>
        private void SubscribeToEvents()
        {
            // make sure we don't accidentally trigger the ContextMenu of the ChildListButton (e.g. when alt key is pressed)
            if (ChildListButton != null)
            {
                ChildListButton.ContextMenu = null;
                // Checked and Unchecked share one handler, which reads IsChecked to decide.
                ChildListButton.Checked += OnChildListButtonToggled;
                ChildListButton.Unchecked += OnChildListButtonToggled;
                ChildListButton.IsVisibleChanged += OnChildListButtonVisibilityChanged;
            }

            if (ChildListMenu != null)
            {
                ChildListMenu.Closed += OnChildListMenuClosed;
                ChildListMenu.Opened += OnChildListMenuOpened;
            }
        }

        /// <summary>
        /// Removes the BreadcrumbItem from monitoring events for the menu and drop down button.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (ChildListButton != null)
            {
                ChildListButton.Checked -= OnChildListButtonToggled;
                ChildListButton.Unchecked -= OnChildListButtonToggled;
                ChildListButton.IsVisibleChanged -= OnChildListButtonVisibilityChanged;
            }

            if (ChildListMenu != null)
            {
                ChildListMenu.Closed -= OnChildListMenuClosed;
                ChildListMenu.Opened -= OnChildListMenuOpened;
            }
        }
    }
}
