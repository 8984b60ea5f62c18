using System;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class DesktopDialogEventArgs.
    /// </summary>
    public class DesktopDialogEventArgs:EventArgs
    {
        /// <summary>
        /// Gets the dialog view model.
        /// </summary>
        /// <value>The dialog view model.</value>
        public DesktopDialogViewModel DialogViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public DialogResultHandler Handler
        {
            // The protected setter lets a subclass swap in its own handler, as the message box
            // args do.
            get;
            protected set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is async requested.
        /// </summary>
        /// <value><c>true</c> if this instance is async requested; otherwise, <c>false</c>.</value>
        public bool IsAsyncRequested
        {
            // Decides which of the handler's two subscriptions takes the event: true goes to the
            // UI thread, and false stays on the publisher's thread.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public object Result
        {
            // Null until the user accepts the dialog.
            get;
            /// <summary>
            /// The handler that gets the result is responsible for
            /// setting the result value. This protects the integrity
            /// of this value for any other listeners that this may
            /// have.
            /// </summary>
            internal set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopDialogEventArgs"/> class.
        /// </summary>
        /// <param name="dialogViewModel">The dialog view model.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="isAsync">if set to <c>true</c> [is async].</param>
        public DesktopDialogEventArgs(DesktopDialogViewModel dialogViewModel, DialogResultHandler handler, bool isAsync)
        {
            // There are no argument checks, so a null view model fails when the handler reads
            // IsValid.
            DialogViewModel = dialogViewModel;
            Handler = handler;
            IsAsyncRequested = isAsync;
        }
    }
}
