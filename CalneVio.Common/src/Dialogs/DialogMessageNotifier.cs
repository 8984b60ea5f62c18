using System.Windows;
using Microsoft.Practices.Unity;
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;
using Microsoft.Practices.Composite.Events;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// Class DialogMessageNotifier.
    /// </summary>
    public class DialogMessageNotifier
    {
        /// <summary>
        /// The _events
        /// </summary>
        private readonly IEventAggregator _events;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogMessageNotifier" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public DialogMessageNotifier(IUnityContainer container)
        {
            // The aggregator is resolved once, and publishes reach only handlers subscribed on
            // this same aggregator.
            _events = container.Resolve<IEventAggregator>();
        }

        /// <summary>
        /// This method provides roundtrip communication
        /// specifically geared for presenting a desktop
        /// dialog to the user and prescribing the result
        /// of that dialog.
        /// </summary>
        /// <param name="dialogViewModel">The dialog view model.</param>
        public object RaiseDesktopDialog(DesktopDialogViewModel dialogViewModel)
        {
            // This is not async, so the publisher-thread subscription handles it and Publish
            // blocks until the dialog closes.
            var args = new DesktopDialogEventArgs(dialogViewModel, null, false);

            _events.GetEvent<DialogEvent>().Publish(args);
            // Null when the dialog was invalid, was not accepted, or no handler was subscribed.
            return args.Result;
        }

        /// <summary>
        /// Raises the desktop dialog async.
        /// </summary>
        /// <param name="dialogViewModel">The dialog view model.</param>
        /// <param name="handler">The handler.</param>
        public void RaiseDesktopDialogAsync(DesktopDialogViewModel dialogViewModel, DialogResultHandler handler)
        {
            // Returns at once. The handler runs later on the UI thread, and only when the user
            // accepts the dialog.
            var args = new DesktopDialogEventArgs(dialogViewModel, handler, true);
            _events.GetEvent<DialogEvent>().Publish(args);
        }

        /// <summary>
        /// This method provides roundtrip communication
        /// specifically geared for presenting a desktop
        /// message box to the user and prescribing the
        /// result of the message.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MessageBoxResult RaiseDesktopMessageBox(DesktopMessageBoxViewModel viewModel)
        {
            // A message box travels on DialogEvent because its args derive from
            // DesktopDialogEventArgs.
            var args = new DesktopMessageBoxEventArgs(viewModel, null, false);

            _events.GetEvent<DialogEvent>().Publish(args);
            // The typed Result turns a missing result into MessageBoxResult.None.
            return args.Result;
        }

        /// <summary>
        /// Raises the desktop message box async.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="handler">The handler.</param>
        public void RaiseDesktopMessageBoxAsync(DesktopMessageBoxViewModel viewModel, MessageBoxResultHandler handler = null)
        {
            var args = new DesktopMessageBoxEventArgs(viewModel, handler, true);
            _events.GetEvent<DialogEvent>().Publish(args);
        }

        /// <summary>
        /// Provides the system message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The image.</param>
        public MessageBoxResult RaiseSystemMessageBox(string message, MessageBoxButton button, MessageBoxImage image)
        {
            var args = new SystemMessageBoxEventArgs(message, button, image, null, false);

            _events.GetEvent<SystemMessageBoxEvent>().Publish(args);

            // Stays at MessageBoxResult.None, the enum's default, if nothing handled the event.
            return args.Result;
        }

        /// <summary>
        /// Provides the system message box asynchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The image.</param>
        /// <param name="handler">The handler.</param>
        public void RaiseSystemMessageBoxAsync(string message, MessageBoxButton button, MessageBoxImage image, MessageBoxResultHandler handler)
        {
            // The handler receives the clicked button after the box closes, on the UI thread.
            var args = new SystemMessageBoxEventArgs(message, button, image, handler, true);
            _events.GetEvent<SystemMessageBoxEvent>().Publish(args);
        }
    }
}
