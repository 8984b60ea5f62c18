using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Class CommandExtensions.
    /// </summary>
    public static class CommandExtensions
    {
        /// <summary>
        /// The execute selector property
        /// </summary>
        public static readonly DependencyProperty ExecuteSelector =
            DependencyProperty.RegisterAttached("ExecuteSelector", typeof (bool), typeof (CommandExtensions), new PropertyMetadata(false, ExecuteSelectorChanged));

        /// <summary>
        /// Sets the execute selector.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetExecuteSelector(DependencyObject d, bool value)
        {
            d.SetValue(ExecuteSelector, value);
        }

        /// <summary>
        /// Gets the execute selector.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns><c>true</c> if the selection executes its command, <c>false</c> otherwise.</returns>
        public static bool GetExecuteSelector(DependencyObject d)
        {
            return (bool)d.GetValue(ExecuteSelector);
        }

        /// <summary>
        /// Handles a change of the execute selector property.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void ExecuteSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Selector-derived controls are handled, and on anything else the property does
            // nothing.
            var selector = d as Selector;

            if (selector == null)
                return;

            // The callback runs only when the value actually changes, so the handler is attached
            // at most once per selector.
            if ((bool)e.NewValue)
            {
                // subscribe to selection changed 
                selector.SelectionChanged += OnSelectionChanged;
            }
            else
            {
                // unsubscribe from selection changed
                selector.SelectionChanged -= OnSelectionChanged;
            }
        }

        /// <summary>
        /// Called when [selection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selector = sender as Selector;

            if (selector == null)
                return;

            // Runs on every selection change, including programmatic ones. When the selection is
            // cleared, SelectedValue is null and nothing runs.
            selector.ExecuteCommand();
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="selector">The selector.</param>
        public static void ExecuteCommand(this Selector selector)
        {
            ////////////////////////////////////////////////////////////////////
            /// Try and pull out a CommandViewModel.
            ////////////////////////////////////////////////////////////////////
            var val = selector.SelectedValue as MainNavigationCommand;
            // A MainNavigationCommand is unwrapped to its NavigationCommand. Otherwise the
            // selected value must itself be a CommandViewModel, and anything else is ignored.
            CommandViewModel command = val != null ? val.NavigationCommand : selector.SelectedValue as CommandViewModel;
            if (command != null)
            {
                // The view model itself is passed as the command parameter.
                command.Command.Execute(command);
            }
        }
    }
}
