/*
 * Hides or restores a WPF window's system menu, and with it the title-bar buttons, by clearing or
 * setting the WS_SYSMENU bit of its native window style. On attach it subscribes to
 * SourceInitialized, so a value set before the window has a native handle is applied as soon as
 * the handle exists. Later changes to IsWindowControlsHidden go through the static
 * property-changed callback. Both paths end in NativeMethods.SetWindowButtonState, which does
 * nothing while the handle is still zero.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interactivity;
using System.Windows.Interop;

namespace CalneVio.Common.Behaviors
{
    public class WindowBehavior : Behavior<Window>
    {
        /// <summary>
        /// The changed handler acts on the Window the behavior is attached to; SourceInitialized
        /// applies the value when the window gets its handle.
        /// </summary>
        public static DependencyProperty IsWindowControlsHiddenProperty = DependencyProperty.Register("IsWindowControlsHidden", typeof(bool), typeof(WindowBehavior), new FrameworkPropertyMetadata(false, OnHideWindowControlsPropertyChanged));

        public bool IsWindowControlsHidden
        {
            get
            {
                return (bool)GetValue(IsWindowControlsHiddenProperty);
            }

            set
            {
                SetValue(IsWindowControlsHiddenProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SourceInitialized += OnSourceInitialized;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SourceInitialized -= OnSourceInitialized;
            base.OnDetaching();
        }

        private void OnSourceInitialized(object sender, EventArgs args)
        {
            // sender is the window raising SourceInitialized. By this point it has a handle, so
            // the current property value can be applied.
            var win = sender as Window;

            if (win == null) 
                return;

            NativeMethods.SetWindowButtonState(win, IsWindowControlsHidden);
        }

        private static void OnHideWindowControlsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var behavior = d as WindowBehavior;
            // The callback is static, so the window is reached through the behavior instance.
            // Before attach, AssociatedObject is null and the change is left for
            // OnSourceInitialized to apply.
            var win = behavior != null ? behavior.AssociatedObject : null;

            if (win == null) 
                return;

            var oldValue = (bool)args.OldValue;
            var newValue = (bool)args.NewValue;

            // An unchanged value skips the native calls.
            if (newValue == oldValue) 
                return;

            NativeMethods.SetWindowButtonState(win, newValue);
        }

        static class NativeMethods
        {
            public const int GWL_STYLE = -16;

            public const int WS_SYSMENU = 0x80000;

            [DllImport("user32.dll", EntryPoint="GetWindowLong", SetLastError=true)]
            public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

            public static void SetWindowButtonState(Window window, bool hideWindow)
            {
                var hwnd = new WindowInteropHelper(window).Handle;

                // A window without a native handle yet is skipped; SourceInitialized applies the
                // value later.
                if (hwnd == IntPtr.Zero)
                    return;

                // The style is read fresh on each call, so only the WS_SYSMENU bit changes: hiding
                // ANDs it out of the current style, showing ORs it back in, and every other style
                // bit is kept.
                var style = hideWindow ? (GetWindowLong(hwnd, GWL_STYLE) & (~WS_SYSMENU)) : (GetWindowLong(hwnd, GWL_STYLE) | WS_SYSMENU);
                SetWindowLong(hwnd, GWL_STYLE, style);
            }
        }
    }
}
