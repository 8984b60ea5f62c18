using System.Windows;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class DesktopMessageBoxEventArgs.
    /// </summary>
    internal class DesktopMessageBoxEventArgs:DesktopDialogEventArgs
    {
        /// <summary>
        /// The _internal handler
        /// </summary>
        private readonly MessageBoxResultHandler _internalHandler;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopMessageBoxEventArgs"/> class.
        /// </summary>
        /// <param name="dialogViewModel">The dialog view model.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="isAsync">if set to <c>true</c> [is async].</param>
        public DesktopMessageBoxEventArgs(DesktopMessageBoxViewModel dialogViewModel, MessageBoxResultHandler handler, bool isAsync)
            : base(dialogViewModel, null, isAsync)
        {
            // The base gets no handler. ResultConverter is installed instead, so the dialog
            // handler's object result reaches the caller as a MessageBoxResult.
            Handler = ResultConverter;
            _internalHandler = handler;
        }

        /// <summary>
        /// Results the converter.
        /// </summary>
        private void ResultConverter(object result)
        {
            // Without a caller handler nothing happens here, and synchronous callers read Result
            // instead.
            if (_internalHandler != null)
            {
                base.Result = result;

                _internalHandler.Invoke(Result);
            }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public new MessageBoxResult Result
        {
            get
            {
                // Null maps to None. Any other value that is not a MessageBoxResult throws
                // InvalidCastException.
                return (MessageBoxResult)(base.Result ?? MessageBoxResult.None);
            }
        }
    }
}
