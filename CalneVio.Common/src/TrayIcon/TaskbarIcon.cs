/*
 * Wraps a Windows Forms NotifyIcon in a WPF element so that the icon's image, tooltip, visibility
 * and double-click command can be set through dependency properties and bindings. Property-changed
 * callbacks push IconSource and ToolTipText into the NotifyIcon, and UpdateVisibility shows it
 * only while the element is Visible and an icon has loaded. Releasing the right button opens the
 * element's ContextMenu at the mouse, and a double-click runs DoubleClickCommand. Custom balloons
 * are WPF popups placed at the work area's bottom-right corner and closed by a dispatcher timer or
 * by CloseBalloon. Dispose runs once, at the latest on application exit or dispatcher shutdown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace CalneVio.Common.TrayIcon
{
    /// <summary>
    /// An icon in the taskbar's notification area: its image, tooltip, context menu (opened with
    /// the right button), double-click command, and balloons (plain tips or WPF content).
    /// The notification-area work is done by the Windows Forms NotifyIcon.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// The callback converts the new image to a Win32 icon; a null image removes the icon and
        /// so hides it.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(TaskbarIcon),
                new FrameworkPropertyMetadata(null, (d, e) => ((TaskbarIcon)d).OnIconSourceChanged((ImageSource)e.NewValue)));

        /// <summary>
        /// The default is the empty string; the callback shortens the text to the notification
        /// area's limit.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon),
                new FrameworkPropertyMetadata(string.Empty, (d, e) => ((TaskbarIcon)d).OnToolTipTextChanged((string)e.NewValue)));

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(TaskbarIcon));

        /// <summary>Set on a custom balloon: the icon that shows it.</summary>
        public static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Owned by this element and disposed only in Dispose.
        /// </summary>
        private readonly Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Its first tick closes the custom balloon. It is started only when ShowCustomBalloon gets
        /// a timeout, and stopped by CloseBalloon and ResetBalloonCloseTimer.
        /// </summary>
        private readonly DispatcherTimer _balloonCloseTimer;
        /// <summary>
        /// The open custom balloon's popup, or null. There is at most one, because
        /// ShowCustomBalloon closes the previous popup first.
        /// </summary>
        private Popup _customBalloon;
        /// <summary>
        /// Set by the first Dispose, so the calls from Exit, ShutdownStarted and the owner do the
        /// work only once.
        /// </summary>
        private bool _isDisposed;

        public TaskbarIcon()
        {
            _notifyIcon = new Forms.NotifyIcon();
            _notifyIcon.DoubleClick += OnNotifyIconDoubleClick;
            _notifyIcon.MouseUp += OnNotifyIconMouseUp;
            _balloonCloseTimer = new DispatcherTimer();
            _balloonCloseTimer.Tick += (sender, e) => CloseBalloon();
            // Visibility is rechecked on load and on IsVisibleChanged, as well as on Visibility
            // changes in OnPropertyChanged.
            IsVisibleChanged += (sender, e) => UpdateVisibility();
            Loaded += (sender, e) => UpdateVisibility();
            // Without a WPF Application object, only the dispatcher shutdown hook below disposes
            // the icon.
            if (Application.Current != null)
            {
                Application.Current.Exit += (sender, e) => Dispose();
            }
            Dispatcher.ShutdownStarted += (sender, e) => Dispose();
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject d)
        {
            // Walks up through parents (see GetParent) and returns the first element that has the
            // property set. This is how a balloon's content finds the icon that ShowCustomBalloon
            // set on the balloon. Returns null when no element in the chain has it.
            for (DependencyObject current = d; current != null; current = GetParent(current))
            {
                var icon = (TaskbarIcon)current.GetValue(ParentTaskbarIconProperty);
                if (icon != null)
                {
                    return icon;
                }
            }
            return null;
        }

        public static void SetParentTaskbarIcon(DependencyObject d, TaskbarIcon value)
        {
            d.SetValue(ParentTaskbarIconProperty, value);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            // After Dispose the NotifyIcon is freed, so balloon requests are ignored.
            if (_isDisposed)
            {
                return;
            }
            _notifyIcon.ShowBalloonTip(10000, title, message, ToToolTipIcon(symbol));
        }

        /// <summary>
        /// Shows the element in a popup above the notification area; it closes after the timeout
        /// (milliseconds; null: when CloseBalloon is called).
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            if (_isDisposed)
            {
                return;
            }
            // Closing first also stops a running close timer, so an earlier balloon's timeout
            // cannot close this one.
            CloseBalloon();

            // Lets the balloon content find this icon through GetParentTaskbarIcon; CloseBalloon
            // clears it again.
            SetParentTaskbarIcon(balloon, this);
            // Measuring with unbounded size gives the natural DesiredSize, used to put the
            // balloon's bottom-right corner one pixel inside the work area's. Example: a work area
            // with right edge 1920 and bottom edge 1040, and a 300x100 balloon, give offsets 1619
            // and 939.
            balloon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect workArea = SystemParameters.WorkArea;
            _customBalloon = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - balloon.DesiredSize.Width - 1,
                VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height - 1,
                StaysOpen = true
            };
            _customBalloon.IsOpen = true;

            // With no timeout, the timer stays stopped and the balloon stays open until
            // CloseBalloon or Dispose. Example: 5000 sets a 5-second interval, and the first tick
            // closes the balloon.
            if (timeout.HasValue)
            {
                _balloonCloseTimer.Interval = TimeSpan.FromMilliseconds(timeout.Value);
                _balloonCloseTimer.Start();
            }
        }

        public void CloseBalloon()
        {
            // The timer is stopped first, so no later tick can close a balloon shown after this
            // call.
            _balloonCloseTimer.Stop();
            Popup balloon = _customBalloon;
            _customBalloon = null;
            if (balloon != null)
            {
                balloon.IsOpen = false;
                if (balloon.Child != null)
                {
                    // Removes the link set by ShowCustomBalloon and takes the element out of the
                    // popup, so the same element can be put in a new popup later.
                    balloon.Child.ClearValue(ParentTaskbarIconProperty);
                }
                balloon.Child = null;
            }
        }

        /// <summary>Keeps the custom balloon open (e.g. while the mouse is over it).</summary>
        public void ResetBalloonCloseTimer()
        {
            // This only stops the timer, it does not restart it. The balloon then stays open until
            // CloseBalloon or another ShowCustomBalloon.
            _balloonCloseTimer.Stop();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            CloseBalloon();
            // Hidden first so that the icon is taken out of the notification area before the
            // NotifyIcon is freed.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        private void OnIconSourceChanged(ImageSource source)
        {
            // The previous Icon is disposed only after the NotifyIcon has taken the new one.
            Icon old = _notifyIcon.Icon;
            _notifyIcon.Icon = source == null ? null : LoadIcon(source);
            if (old != null)
            {
                old.Dispose();
            }
            // A null or unloadable source leaves Icon null, which hides the NotifyIcon.
            UpdateVisibility();
        }

        private void OnToolTipTextChanged(string text)
        {
            // A null value from a binding becomes empty. Example: a 70-character text keeps its
            // first 63 characters.
            text = text ?? string.Empty;
            // The notification area shows at most 63 characters.
            _notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        private void UpdateVisibility()
        {
            if (!_isDisposed)
            {
                // The icon shows only when both the WPF Visibility is Visible and an icon has
                // loaded.
                _notifyIcon.Visible = Visibility == Visibility.Visible && _notifyIcon.Icon != null;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Every Visibility change rechecks whether the NotifyIcon may be shown.
            if (e.Property == VisibilityProperty)
            {
                UpdateVisibility();
            }
        }

        private void OnNotifyIconDoubleClick(object sender, EventArgs e)
        {
            ICommand command = DoubleClickCommand;
            // CanExecute is checked with the same null parameter that Execute receives.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        private void OnNotifyIconMouseUp(object sender, Forms.MouseEventArgs e)
        {
            // Only a right-button release with a ContextMenu set opens the menu; other buttons are
            // ignored here.
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }
            // The menu opens as a popup from a Windows Forms event, so the DataContext is copied
            // to it explicitly for its bindings.
            ContextMenu.DataContext = DataContext;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
        }

        private static Icon LoadIcon(ImageSource source)
        {
            Uri uri;
            // The image's string form is read as a URI; a string that is not a URI gives no icon.
            if (!Uri.TryCreate(source.ToString(), UriKind.RelativeOrAbsolute, out uri))
            {
                return null;
            }
            // Absolute file URIs are loaded from disk; any other URI is read as an application
            // resource.
            if (uri.IsAbsoluteUri && uri.IsFile)
            {
                return new Icon(uri.LocalPath);
            }
            var resource = Application.GetResourceStream(uri);
            // A missing resource gives no icon.
            if (resource == null)
            {
                return null;
            }
            using (Stream stream = resource.Stream)
            {
                return new Icon(stream);
            }
        }

        private static Forms.ToolTipIcon ToToolTipIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info:
                    return Forms.ToolTipIcon.Info;
                case BalloonIcon.Warning:
                    return Forms.ToolTipIcon.Warning;
                case BalloonIcon.Error:
                    return Forms.ToolTipIcon.Error;
                // Every other BalloonIcon value shows no symbol.
                default:
                    return Forms.ToolTipIcon.None;
            }
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            // Prefers the visual parent. A non-Visual, or a Visual with no visual parent, falls
            // back to its logical parent.
            var visualParent = d is Visual ? VisualTreeHelper.GetParent(d) : null;
            return visualParent ?? LogicalTreeHelper.GetParent(d);
        }
    }
}
