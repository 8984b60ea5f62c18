using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Utilities;
using R5C = CalneVio.Common.Converters;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Interaction logic for WindowControls.xaml
    /// </summary>
    public partial class WindowControls : UserControl
    {
        /// <summary>
        /// Set only once the control is loaded; the button handlers assert it is present.
        /// </summary>
        private Window _window;

        public WindowControls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get a reference to the owning window after it is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Null when the control is not hosted inside a Window.
            _window = Window.GetWindow(this);
        }

        /// <summary>
        /// Window has requested that the application be minimized.
        /// </summary>
        private void OnMinimizeClicked(object sender, RoutedEventArgs e)
        {
            Validate.AssertNotNull(_window);

            _window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// If the application window is maximized, restore the window, otherwise when the window is not maximized,
        /// maximize the window. Uses WindowState when determining the window's state.
        /// </summary>
        private void OnMaximizeClicked(object sender, RoutedEventArgs e)
        {
            Validate.AssertNotNull(_window);

            var windowState = _window.WindowState;

            // Any state other than Maximized, including Minimized, goes to Maximized.
            switch (windowState)
            {
                case WindowState.Maximized:
                    _window.WindowState = WindowState.Normal;
                    break;

                default:
                    _window.WindowState = WindowState.Maximized;
                    break;
            }
        }

        /// <summary>
        /// Close the application's window.
        /// </summary>
        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            Validate.AssertNotNull(_window);

            _window.Close();
        }

        #region dependency properties

        /// <summary>
        /// All three buttons default to visible; the XAML binds to these through a UserControl
        /// ancestor and BooleanToVisibilityConverter, so false collapses the button.
        /// </summary>
        private static readonly DependencyProperty IsMinimizeVisibleProperty =
            DependencyProperty.Register(
                "IsMinimizeVisible",
                typeof(bool),
                typeof(WindowControls),
                new FrameworkPropertyMetadata(true));

        private static readonly DependencyProperty IsMaximizeVisibleProperty =
            DependencyProperty.Register(
                "IsMaximizeVisible",
                typeof(bool),
                typeof(WindowControls),
                new FrameworkPropertyMetadata(true));

        private static readonly DependencyProperty IsCloseVisibleProperty =
            DependencyProperty.Register(
                "IsCloseVisible",
                typeof(bool),
                typeof(WindowControls),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Determines if the minimize button is visible.
        /// </summary>
        public bool IsMinimizeVisible
        {
            get { return (bool) GetValue(IsMinimizeVisibleProperty); }
            set { SetValue(IsMinimizeVisibleProperty, value); }
        }

        /// <summary>
        /// Determines if the maximize button is visible.
        /// </summary>
        public bool IsMaximizeVisible
        {
            get { return (bool)GetValue(IsMaximizeVisibleProperty); }
            set { SetValue(IsMaximizeVisibleProperty, value); }
        }

        /// <summary>
        /// Determines if the close button is visible.
        /// </summary>
        public bool IsCloseVisible
        {
            get { return (bool)GetValue(IsCloseVisibleProperty); }
            set { SetValue(IsCloseVisibleProperty, value); }
        }
        #endregion
    }
}
