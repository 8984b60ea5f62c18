using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Logger;
using CalneVio.Common.Resources;
using CalneVio.Common.View;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// Class DialogMessageHandler.
    /// </summary>
    public class DialogMessageHandler
    {
        /// <summary>
        /// The _unity container
        /// </summary>
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// The _window
        /// </summary>
        private readonly Window _window;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogMessageHandler"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="window">The window.</param>
        public DialogMessageHandler(IUnityContainer container, Window window)
        {
            // Subscribing in the constructor means this handler receives dialog events as soon as
            // it is built. The window is the dialog owner and the dispatcher for system message
            // boxes.
            _unityContainer = container;
            _window = window;
            SubscribeToEvents();
        }

        /// <summary>
        /// Raises the desktop dialog.
        /// </summary>
        /// <param name="args">The <see cref="DesktopDialogEventArgs"/> instance containing the event data.</param>
        private void RaiseDesktopDialog(DesktopDialogEventArgs args)
        {
            if (args.DialogViewModel.IsValid)
            {
                var dialog = new DesktopDialogWindow(args.DialogViewModel);

                try
                {
                    // If the owner cannot be set, the failure is logged and the dialog is still
                    // shown, just without an owner.
                    dialog.Owner = _window;
                }
                catch (Exception ex)
                {
                    LogService.Logger.Info("Unable to set owner window ", ex);
                    /////////////////////////////////////////////////////////////////////////////////////////////
                    // possible exceptions
                    // System.ArgumentException : 'value' cannot be a visual ancestor of the current Window
                    // InvalidOperationException : Cannot set Owner after window has been shown
                    /////////////////////////////////////////////////////////////////////////////////////////////
                }

                if (!_window.IsForegroundWindow() && args.DialogViewModel.FlashOnComplete)
                {
                    _window.FlashWindow(WindowFlashOptions.FlashAllUntilFocus);
                }

                bool? dialogResult = dialog.ShowDialog();

                // Result is set and the handler called only when the dialog returns true.
                // Cancelling or closing leaves Result null.
                if ((dialogResult ?? false) && dialogResult.HasValue)
                {
                    args.Result = args.DialogViewModel.Result;
                    if (args.Handler != null)
                    {
                        // call the handler
                        args.Handler.Invoke(args.DialogViewModel.Result);
                    }
                }
            }

            /////////////////////////////////////////////////////////////////////////////////////////////
            /// Note that if the view model is accepted by the dialog
            /// by the user, topics may end using the on-complete
            /// handler. This can change the validity of the dialog
            /// view. Because of this, we should only call on complete
            /// if the dialog was valid to begin with.
            /////////////////////////////////////////////////////////////////////////////////////////////
            if (args.DialogViewModel.OnComplete != null)
            {
                args.DialogViewModel.OnComplete.Execute(null);
            }
        }

        /// <summary>
        /// Raises the system message box.
        /// </summary>
        /// <param name="args">The <see cref="SystemMessageBoxEventArgs"/> instance containing the event data.</param>
        private void RaiseSystemMessageBox(SystemMessageBoxEventArgs args)
        {
            // Invoke blocks until the box closes, so on the publisher-thread path args.Result is
            // filled before Publish returns.
            _window.Dispatcher.Invoke(() =>
                {
                    args.Result = MessageBox.Show(args.Message, Language.ProductName, args.Buttons, args.Image);

                    if (args.Handler != null)
                    {
                        args.Handler.Invoke(args.Result);
                    }
                });
        }
        
        /// <summary>
        /// Subscribes to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            // subscribe to the messages
            var eventService = _unityContainer.Resolve<IEventAggregator>();
            // Each event gets two subscriptions with opposite filters, so every publish is handled
            // exactly once. Async requests are queued to the UI thread. Sync requests run on the
            // publisher's thread, so Publish returns only after the user answers. Passing false
            // keeps only a weak reference to this handler, so this object must be kept alive
            // elsewhere or the subscriptions lapse.
            eventService.GetEvent<DialogEvent>().Subscribe(RaiseDesktopDialog, ThreadOption.UIThread, false, a =>  a.IsAsyncRequested); 
            eventService.GetEvent<DialogEvent>().Subscribe(RaiseDesktopDialog, ThreadOption.PublisherThread, false, a => !a.IsAsyncRequested);
            
            // system message box
            eventService.GetEvent<SystemMessageBoxEvent>().Subscribe(RaiseSystemMessageBox, ThreadOption.UIThread, false, a => a.IsAsyncRequested);
            eventService.GetEvent<SystemMessageBoxEvent>().Subscribe(RaiseSystemMessageBox, ThreadOption.PublisherThread, false, a => !a.IsAsyncRequested);
        }
    }
}
