using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Helpers for the application's windows: modal showing over the main window, keeping a window
    /// on screen, flashing it and choosing its render mode.
    /// </summary>
    public static class WindowExtensions
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Shows the window modally over the application's main window.
        /// </summary>
        public static bool? ShowModalWindow(this Window window)
        {
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            return ShowModalWindow(window, owner);
        }

        /// <summary>
        /// Shows the window modally over the given owner; an owner that is the window itself or is
        /// not shown is not used.
        /// </summary>
        public static bool? ShowModalWindow(this Window window, Window owner)
        {
            if (window.Owner == null && owner != null && owner != window && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            return window.ShowDialog();
        }

        /// <summary>
        /// Moves the window back onto the virtual screen when it lies (partly) outside it, and
        /// shrinks it to the screen when it is larger.
        /// </summary>
        public static void ValidateWindowPosition(this Window window)
        {
            double screenLeft = SystemParameters.VirtualScreenLeft;
            double screenTop = SystemParameters.VirtualScreenTop;
            double screenWidth = SystemParameters.VirtualScreenWidth;
            double screenHeight = SystemParameters.VirtualScreenHeight;

            if (window.Width > screenWidth)
            {
                window.Width = screenWidth;
            }
            if (window.Height > screenHeight)
            {
                window.Height = screenHeight;
            }
            if (double.IsNaN(window.Left) || double.IsNaN(window.Top))
            {
                return;
            }
            if (window.Left < screenLeft)
            {
                window.Left = screenLeft;
            }
            if (window.Top < screenTop)
            {
                window.Top = screenTop;
            }
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            if (window.Left + width > screenLeft + screenWidth)
            {
                window.Left = screenLeft + screenWidth - width;
            }
            if (window.Top + height > screenTop + screenHeight)
            {
                window.Top = screenTop + screenHeight - height;
            }
        }

        /// <summary>
        /// Saves a JPEG picture of the application's main window (for bug reports).
        /// </summary>
        public static void GetAppScreenShot(string fileName)
        {
            Window window = Application.Current.MainWindow;
            var bitmap = new RenderTargetBitmap((int)Math.Max(1, window.ActualWidth), (int)Math.Max(1, window.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(window);
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = System.IO.File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        public static bool IsForegroundWindow(this Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            return handle != IntPtr.Zero && handle == GetForegroundWindow();
        }

        public static void FlashWindow(this Window window, WindowFlashOptions options)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = (uint)options,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Sets the render mode of the window's presentation source (software rendering where the
        /// graphics driver misbehaves); before the window has a handle it is set once it gets one.
        /// </summary>
        public static void SetRenderMode(this Window window, RenderMode renderMode)
        {
            var source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null)
            {
                source.CompositionTarget.RenderMode = renderMode;
                return;
            }
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                window.SourceInitialized -= handler;
                var initialized = PresentationSource.FromVisual(window) as HwndSource;
                if (initialized != null)
                {
                    initialized.CompositionTarget.RenderMode = renderMode;
                }
            };
            window.SourceInitialized += handler;
        }
    }
}
