/*
 * An attached bool property on a Window. Setting it true subscribes a static handler to the
 * window's ContentRendered event, and that handler calls the ValidateWindowPosition extension each
 * time content is rendered. Setting it back to false unsubscribes the handler.
 */
using System;
using System.Windows;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Behaviors
{
    public static class AutoValidateWindowPositionBehavior
    {
        /// <summary>
        /// The default is false. WPF skips the callback when a set leaves the value unchanged, so
        /// setting true twice in a row does not subscribe the handler twice.
        /// </summary>
        public static readonly DependencyProperty AutoValidateWindowPositionProperty =
            DependencyProperty.RegisterAttached("AutoValidateWindowPosition", typeof (bool),
                typeof (AutoValidateWindowPositionBehavior), new UIPropertyMetadata(false, OnAutoValidateWindowPosition));

        public static bool GetAutoValidateWindowPosition(Window window)
        {
            return (bool) window.GetValue(AutoValidateWindowPositionProperty);
        }

        public static void SetAutoValidateWindowPosition(Window window, bool value)
        {
            window.SetValue(AutoValidateWindowPositionProperty, value);
        }

        public static void OnAutoValidateWindowPosition(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var window = depObj as Window;
            if (window == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool) e.NewValue)
            {
                window.ContentRendered += OnWindowContentRendered;
                return;
            }

            window.ContentRendered -= OnWindowContentRendered;
        }

        /// <summary>
        /// This is a static method, so the delegate built for -= compares equal to the one added
        /// with +=, and removal works without any stored state.
        /// </summary>
        private static void OnWindowContentRendered(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window == null)
            {
                return;
            }

            window.ValidateWindowPosition();
        }
    }
}
