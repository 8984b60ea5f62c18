/*
 * Attaches a ContextMenu to a Button through the ButtonMenu attached property and shows it below
 * the button on click. Setting the property rewires the button's Click handler, and each click
 * toggles the menu's IsOpen state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CalneVio.Common.Extensions
{
    public static class ButtonExtensions
    {
        public static readonly DependencyProperty ButtonMenuProperty =
          DependencyProperty.RegisterAttached(
              "ButtonMenu",
              typeof(ContextMenu),
              typeof(ButtonExtensions),
              new FrameworkPropertyMetadata(null, OnButtonMenuChanged));

        public static ContextMenu GetButtonMenu(DependencyObject d)
        {
            return (ContextMenu)d.GetValue(ButtonMenuProperty);
        }

        public static void SetButtonMenu(DependencyObject d, ContextMenu value)
        {
            d.SetValue(ButtonMenuProperty, value);
        }

        private static void OnButtonMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as Button;

            // Non-Button targets are ignored, so the value is stored but has no effect.
            if (button == null)
                return;

            var menu = e.NewValue as ContextMenu;

            // Removing the handler first keeps repeated sets from subscribing the button twice,
            // and setting the property to null leaves it unsubscribed.
            button.Click -= OnButtonClicked;

            if (menu != null)
            {
                // PlacementTarget anchors the menu to this button, so Bottom placement is measured
                // against it.
                menu.PlacementTarget = button;
                menu.Placement = PlacementMode.Bottom;

                button.Click += OnButtonClicked;
            }
        }

        private static void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null)
                return;

            var contextMenu = GetButtonMenu(button);

            ////////////////////////////////////////////////////////////////////////////////
            /// Toggling the state of the menu provides a hover function
            ////////////////////////////////////////////////////////////////////////////////
            if (contextMenu != null)
                contextMenu.IsOpen = !contextMenu.IsOpen;
        }
    }
}
