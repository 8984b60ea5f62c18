using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    public partial class SplitButton : UserControl, ICommandSource
    {
        // Using a DependencyProperty as the backing store for MainContent. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MainContentProperty
            = DependencyProperty.Register("MainContent", typeof(object), typeof(SplitButton), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Menu. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MenuProperty
            = DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(SplitButton), new PropertyMetadata(null, OnMenuChanged));

        // Using a DependencyProperty as the backing store for ICommandProperty. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandProperty
            = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton), new PropertyMetadata(null, CommandChanged));

        // Using a DependencyProperty as the backing store for CommandTarget. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandTargetProperty
            = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SplitButton), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for CommandParameterProperty. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandParameterProperty
            = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitButton), new PropertyMetadata(null, CommandParameterChanged));

        public SplitButton()
        {
            InitializeComponent();
            // Stays disabled until a non-null Command is assigned (see CommandChanged).
            this.IsEnabled = false;
        }

        public object MainContent
        {
            get
            {
                return GetValue(MainContentProperty);
            }
            set
            {
                SetValue(MainContentProperty, value);
            }
        }

        public ContextMenu Menu
        {
            get
            {
                return (ContextMenu)GetValue(MenuProperty);
            }
            set
            {
                SetValue(MenuProperty, value);
            }
        }

        #region Events
        private void OnDropDown(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = Menu;
            if (cm != null)
            {
                // Sizing the menu to both buttons makes it line up under the whole control rather
                // than just the arrow.
                cm.Width = MainButton.ActualWidth + DropDown.ActualWidth;
                // Toggles, so a second click on the arrow closes an open menu.
                cm.IsOpen = !cm.IsOpen;
            }
        }

        /// <summary>
        /// Anchors any new menu below this control so it drops down from it.
        /// </summary>
        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu cm = e.NewValue as ContextMenu;
            SplitButton ctrl = d as SplitButton;

            if (cm != null && ctrl != null)
            {
                cm.PlacementTarget = ctrl;
                cm.Placement = PlacementMode.Bottom;
            }
        }
        #endregion Events

        #region ICommandSource Implementation

        /// <summary>
        /// The value lives on MainButton, so the inner button's Command binding and this property
        /// read the same storage.
        /// </summary>
        public ICommand Command
        {
            get
            {
                // Pass-through to MainButton
                return (ICommand)MainButton.GetValue(CommandProperty);
            }
            set
            {
                MainButton.SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                // Pass-through to MainButton
                return MainButton.GetValue(CommandParameterProperty);
            }
            set
            {
                MainButton.SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Commands always target MainButton; values assigned to this property are ignored.
        /// </summary>
        public IInputElement CommandTarget
        {
            get
            {
                return MainButton;
            }
            set
            {
            }
        }

        /// <summary>
        /// Enables the control for any non-null command without consulting CanExecute; a null
        /// command disables it.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton ctrl = d as SplitButton;
            ICommand command = e.NewValue as ICommand;
            ctrl.IsEnabled = (command != null);
        }

        private static void CommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton ctrl = d as SplitButton;
            // Bindings set Command on this control; the Command wrapper reads MainButton instead.
            ICommand command = (ICommand)ctrl.GetValue(CommandProperty);
            ctrl.IsEnabled = ((command != null) && command.CanExecute(e.NewValue));
        }
        #endregion ICommandSource Implementation
    }
}
