using System.Windows;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class SystemMessageBoxEventArgs.
    /// </summary>
    internal sealed class SystemMessageBoxEventArgs
    {
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }
        /// <summary>
        /// Gets the buttons.
        /// </summary>
        /// <value>The buttons.</value>
        public MessageBoxButton Buttons { get; private set; }
        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public MessageBoxImage Image { get; private set; }
        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public MessageBoxResultHandler Handler { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this instance is async requested.
        /// </summary>
        /// <value><c>true</c> if this instance is async requested; otherwise, <c>false</c>.</value>
        public bool IsAsyncRequested { get; private set; }
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemMessageBoxEventArgs" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="image">The image.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="isAsync">if set to <c>true</c> [is async].</param>
        internal SystemMessageBoxEventArgs(string message, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResultHandler handler, bool isAsync)
        {
            // Everything except Result is fixed at construction. Result starts as
            // MessageBoxResult.None and is set by the handler when the box closes. The class is a
            // plain payload, not an EventArgs, and stays inside this assembly.
            Message = message;
            Buttons = buttons;
            Image = image;
            // Handler may be null, and the handler checks for that before invoking it.
            Handler = handler;
            IsAsyncRequested = isAsync;
        }
    }
}
