/*
 * Shows a folder path as a row of breadcrumb buttons. The ItemsControl wraps each item in a
 * BreadcrumbItem, and as each container is prepared it sets the crumb's command to ItemCommand and
 * its parameter to the item, so a click hands that item to the command. The drive and
 * format-change commands, the drive-button flag and the orientation are only stored as dependency
 * properties; nothing in this class reads them. The automation peer reports each crumb as a button
 * under its own class name.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// The path of the shown folder as a row of breadcrumb buttons: a button runs ItemCommand with
    /// its item; the drive button runs DriveCommand.
    /// </summary>
    public class BreadCrumbNavigation : ItemsControl
    {
        /// <summary>
        /// Defaults to true, so the drive button stays enabled unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty IsDriveButtonEnabledProperty =
            DependencyProperty.Register("IsDriveButtonEnabled", typeof(bool), typeof(BreadCrumbNavigation), new PropertyMetadata(true));

        public static readonly DependencyProperty DriveCommandProperty =
            DependencyProperty.Register("DriveCommand", typeof(ICommand), typeof(BreadCrumbNavigation));

        public static readonly DependencyProperty ItemCommandProperty =
            DependencyProperty.Register("ItemCommand", typeof(ICommand), typeof(BreadCrumbNavigation));

        public static readonly DependencyProperty FormatChangedCommandProperty =
            DependencyProperty.Register("FormatChangedCommand", typeof(ICommand), typeof(BreadCrumbNavigation));

        /// <summary>
        /// Reuses StackPanel's Orientation property with a Horizontal default, so a panel in the
        /// template can bind to the same property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            StackPanel.OrientationProperty.AddOwner(typeof(BreadCrumbNavigation), new FrameworkPropertyMetadata(Orientation.Horizontal));

        public bool IsDriveButtonEnabled
        {
            get { return (bool)GetValue(IsDriveButtonEnabledProperty); }
            set { SetValue(IsDriveButtonEnabledProperty, value); }
        }

        public ICommand DriveCommand
        {
            get { return (ICommand)GetValue(DriveCommandProperty); }
            set { SetValue(DriveCommandProperty, value); }
        }

        public ICommand ItemCommand
        {
            get { return (ICommand)GetValue(ItemCommandProperty); }
            set { SetValue(ItemCommandProperty, value); }
        }

        /// <summary>Run when the crumbs change their format (e.g. are shortened to fit).</summary>
        public ICommand FormatChangedCommand
        {
            get { return (ICommand)GetValue(FormatChangedCommandProperty); }
            set { SetValue(FormatChangedCommandProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BreadcrumbItem();
        }

        /// <summary>
        /// An item that already is a BreadcrumbItem serves as its own container; any other item
        /// gets a new one from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is BreadcrumbItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var crumb = (BreadcrumbItem)element;
            // ItemCommand is copied rather than bound, so changing it later does not reach crumbs
            // that were already generated until they are prepared again.
            crumb.Command = ItemCommand;
            crumb.CommandParameter = item;
        }
    }

    /// <summary>Automation of a breadcrumb: it is a button.</summary>
    public class BreadCrumbItemAutomationPeer : ButtonAutomationPeer
    {
        public BreadCrumbItemAutomationPeer(BreadcrumbItem owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            // The class name that automation clients see for each crumb, in place of the one
            // ButtonAutomationPeer would report.
            return "BreadcrumbItem";
        }
    }
}
