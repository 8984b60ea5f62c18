/*
 * Saves and restores a window's size, position and state through a WindowSettings object. Setting
 * the attached Save property to true on a Window creates an instance that hooks Initialized,
 * Loaded and Closing. Initialized restores the bounds and any state other than maximized, Loaded
 * then applies a saved maximized state, and Closing stores the state and restore bounds. The
 * Settings object is created on first use.
 */
using System.ComponentModel;
using System.Windows;
using System;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Use this class to automatically save and load the Main Window settings.
    /// </summary>
    public class MainWindowSettings
    {
        private WindowSettings _windowettings;
        public Window Window { get; set; }

        public MainWindowSettings(Window window)
        {
            Window = window;
        }

        /// <summary>
        /// The change callback is the only entry point: the property itself stores nothing beyond
        /// the flag.
        /// </summary>
        public static readonly DependencyProperty SaveProperty =
            DependencyProperty.RegisterAttached(
                "Save",
                typeof (bool),
                typeof (WindowSettings),
                new FrameworkPropertyMetadata(OnSaveInvalidated));

        /// <summary>
        /// If this dependency property is set to true, this attached class will handle saving and updating the 
        /// settings for this window's size and position.
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="enabled"></param>
        public static void SetSave(DependencyObject dependencyObject, bool enabled)
        {
            dependencyObject.SetValue(SaveProperty, enabled);
        }

        private static void OnSaveInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var window = dependencyObject as Window;
            // Non-Window elements and false are ignored, and false does not detach an earlier
            // instance. Setting true again after false attaches a second instance.
            if (window != null && ((bool) e.NewValue))
            {
                var windowSettings = new MainWindowSettings(window);
                windowSettings.Attach();
            }
        }

        protected virtual void LoadWindowState()
        {
            Settings.Reload();

            // When Position is Rect.Empty, the window keeps its own placement.
            if (Settings.Position != Rect.Empty)
            {
                Window.Left = Settings.Position.Left;
                Window.Top = Settings.Position.Top;
                Window.Width = Settings.Position.Width;
                Window.Height = Settings.Position.Height;
            }

            // A maximized state is applied later in window_Loaded, so only the bounds and a normal
            // or minimized state are set here.
            if (Settings.State != WindowState.Maximized)
            {
                Window.WindowState = Settings.State;
            }
        }

        protected virtual void SaveWindowState()
        {
            Settings.State = Window.WindowState;
            // RestoreBounds keeps the normal size and position even when the window closes
            // maximized or minimized.
            Settings.Position = Window.RestoreBounds;
            Settings.Save();
        }

        private void Attach()
        {
            if (Window != null)
            {
                Window.Closing += window_Closing;
                Window.Initialized += window_Initialized;
                Window.Loaded += window_Loaded;
            }
        }

        void window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.State == WindowState.Maximized)
            {
                Window.WindowState = Settings.State;
            }
        }

        void window_Initialized(object sender, EventArgs e)
        {
            LoadWindowState();
        }

        void window_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowState();
        }

        public WindowSettings Settings
        {
            get
            {
                if (_windowettings == null)
                {
                    _windowettings = new WindowSettings(Window);
                }

                return _windowettings;
            }
        }
    }
}
