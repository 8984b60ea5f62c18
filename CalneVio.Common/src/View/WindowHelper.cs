/*
 * Changes the native Win32 style and position of WPF windows through user32 calls on the window
 * handle. The handle must already exist, which is why ResetWindow is called from
 * OnSourceInitialized; before that, WindowInteropHelper returns a zero handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CalneVio.Common.View
{
    public class WindowHelper
    {
        // Windows API libraries
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        // Constants
        // Get and SetWindowLong flags
        private const int GWL_EXSTYLE = -20;   // Get/Set extended style of window. Used to remove the window icon.
        private const int GWL_STYLE = -16;     // Get/Set window style. Used to remove window control buttons.
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int WS_SYSMENU = 0x80000;

        // SetWindowPos flags
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        // Window message flags
        private const uint WM_SETICON = 0x0080;

        public static void SetWindowScreenPosition(Window window, int x, int y)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // SWP_NOSIZE and SWP_NOZORDER make the call ignore the zero size and the null
            // insert-after handle, so only the position changes.
            SetWindowPos(hwnd, IntPtr.Zero, x , y, 0, 0, SWP_NOSIZE | SWP_NOZORDER);
        }

        public static void ResetWindow(Window window, WinStyle windowStyle)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            // When both flags are set, only WS_SYSMENU is removed and the icon step is skipped.
            // Without a system menu the title bar shows neither an icon nor a close button.
            if ((windowStyle & WinStyle.NO_CLOSE) > 0 && (windowStyle & WinStyle.NO_ICON) > 0)
            {
                // Disable modal window title bar close button.
                int style = GetWindowLong(hwnd, GWL_STYLE);
                SetWindowLong(hwnd, GWL_STYLE, style & ~WS_SYSMENU);

                return;
            }

            if ((windowStyle & WinStyle.NO_ICON) > 0)
            {
                // Disable modal window ICON
                int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // A dialog modal frame is drawn without an icon, and WM_SETICON with a null icon
                // handle clears any small icon already set.
                SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_DLGMODALFRAME);
                SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
