/*
 * Shows a message balloon above a tray icon, with buttons bound to a MessageBalloonPopupViewModel.
 * A one-shot timer closes the balloon four seconds after the mouse leaves it. Moving the pointer
 * back over the balloon disarms that timer and resets the tray icon's own close timer, so the
 * balloon stays open while hovered. A button click stores the button's Tag in Result, passes the
 * view model to the CloseNow callback, and closes the balloon. Loading a cancel button pre-sets
 * Result to its Tag.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common.TrayIcon;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Carries the popup's view model to CloseNow handlers so they can read the chosen Result.
    /// </summary>
    public class MessageBalloonPopupButtonEventArgs : EventArgs
    {
        public MessageBalloonPopupButtonEventArgs(MessageBalloonPopupViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public MessageBalloonPopupViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// Interaction logic for MessageBalloonPopupView.xaml
    /// </summary>
    public partial class MessageBalloonPopupView : UserControl
    {
        private readonly Timer _popupTimer;

        public MessageBalloonPopupView(ViewModelBase viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // A timer built from just a callback has an infinite due time, so it stays idle until
            // OnMouseLeave arms it.
            _popupTimer = new Timer(CloseBalloonCallback);
        }

        private void CloseBalloonCallback(object state)
        {
            // The timer callback runs on a thread-pool thread, so the balloon is looked up and
            // closed through the application dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
                                                   {
                                                       TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
                                                       if (taskbarIcon != null)
                                                       {
                                                           taskbarIcon.CloseBalloon();
                                                       }
                                                   });
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbarIcon.ResetBalloonCloseTimer();
            // This view's own timer is disarmed as well, so neither timer closes the balloon while
            // the pointer is over it.
            _popupTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Fires once, 4000 ms after the pointer leaves; entering again before then cancels it.
            _popupTimer.Change(4000, Timeout.Infinite);
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MessageBalloonPopupViewModel;
            var sourceButton = (Button)null;
            if (viewModel != null)
            {
                sourceButton = (Button)e.Source;
                viewModel.Result = sourceButton.Tag;

                // CloseNow is a delegate invoked only when one is assigned, and it runs before the
                // balloon closes.
                if (viewModel.CloseNow != null)
                {
                    viewModel.CloseNow(this, new MessageBalloonPopupButtonEventArgs(viewModel));
                }
            }

            // The balloon closes even when the DataContext is not a MessageBalloonPopupViewModel.
            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbarIcon != null)
            {
                taskbarIcon.CloseBalloon();
            }
        }

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            if (button.IsDefault)
            {
                button.Focus();
            }

            if (button.IsCancel)
            {
                var viewModel = DataContext as MessageBalloonPopupViewModel;
                if (viewModel != null && button.Tag != null)
                {
                    // Only a non-null Tag is cast, and the cast expects cancel buttons to carry a
                    // MessageBoxResult as their Tag.
                    viewModel.Result = (MessageBoxResult)button.Tag;
                }
            }
        }
    }
}
