/*
 * Provides the attached ClickCommand property. Setting it on a ButtonBase hooks the button's Click
 * event, and setting it on any other UIElement hooks MouseLeftButtonUp instead. Either handler
 * reads the command back from the element and runs it with a null parameter when CanExecute(null)
 * allows.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// ClickCommand: runs a command when an element (e.g. an image used as a button) is clicked
    /// with the left mouse button; a button runs it on its Click.
    /// </summary>
    public static class ExtendMVVM
    {
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.RegisterAttached("ClickCommand", typeof(ICommand), typeof(ExtendMVVM),
                new PropertyMetadata(null, OnClickCommandChanged));

        public static ICommand GetClickCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClickCommandProperty);
        }

        public static void SetClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClickCommandProperty, value);
        }

        private static void OnClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ButtonBase;
            if (button != null)
            {
                // The handler is removed before it is added, so setting a command again never
                // hooks the handler twice, and setting null leaves it unhooked.
                button.Click -= OnClick;
                if (e.NewValue != null)
                {
                    button.Click += OnClick;
                }
                // Returning here keeps a button from also getting the mouse-up handler, so one
                // click runs the command only once.
                return;
            }
            var element = d as UIElement;
            if (element != null)
            {
                element.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                if (e.NewValue != null)
                {
                    element.MouseLeftButtonUp += OnMouseLeftButtonUp;
                }
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            Execute((DependencyObject)sender);
        }

        private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            // Nothing runs when the release happens over a disabled element or reaches the element
            // while the pointer is no longer over it, as can happen under mouse capture.
            if (element.IsEnabled && element.IsMouseOver)
            {
                Execute(element);
            }
        }

        private static void Execute(DependencyObject d)
        {
            // The command is read at click time, so the latest value of the property is the one
            // that runs.
            ICommand command = GetClickCommand(d);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
