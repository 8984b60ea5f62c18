using System;
using System.Windows;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class EventNotifierArgs.
    /// </summary>
    public class EventNotifierArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public EventNotifierContinueDelegate Continue { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object Data { get; set; }
    }

    /// <summary>
    /// Class EventNotifier.
    /// </summary>
    public class EventNotifier
    {
        /// <summary>
        /// Occurs when [on event raised].
        /// </summary>
        internal event EventHandler<EventNotifierArgs> OnEventRaised;
        /// <summary>
        /// The _is registered
        /// </summary>
        private bool _isRegistered;

        /// <summary>
        /// Raises the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Raise(string message)
        {
            // Only a message is sent, so Data stays null and Continue is never set by this class.
            Eventer.Raise(this, OnEventRaised, new EventNotifierArgs { Message = message});
        }

        /// <summary>
        /// Raises the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="data">The data.</param>
        public void Raise(string message, object data)
        {
            Eventer.Raise(this, OnEventRaised, new EventNotifierArgs { Message = message, Data = data });
        }

        /// <summary>
        /// Registers the event handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RegisterEventHandler(EventHandler<EventNotifierArgs> handler)
        {
            // Only the first handler is ever attached. Later calls are ignored, even with a
            // different handler, and this class offers no way to remove it.
            if (_isRegistered)
            {
                return;
            }
            // The event is internal, so from outside this assembly this method is the only way to
            // subscribe.
            OnEventRaised += handler;
            _isRegistered = true;
        }
    }
}
