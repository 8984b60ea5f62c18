using System.Collections.Generic;

namespace Torrora.Common.Utilities.Notification
{
    /// <summary>
    /// A notifier that keeps the messages sent to it (the media sync engine hands one to each command of a batch and
    /// reports the collected messages when the batch ends). Target names what the messages are about.
    /// </summary>
    public class NotificationCollector : INotifier
    {
        private readonly List<INotificationMessage> _messages = new List<INotificationMessage>();

        public object Target { get; set; }

        /// <summary>A copy of the messages collected so far, in the order they came.</summary>
        public IEnumerable<INotificationMessage> Messages
        {
            get { lock (_messages) { return _messages.ToArray(); } }
        }

        public NotificationHandle Notify(INotificationMessage message)
        {
            lock (_messages)
            {
                _messages.Add(message);
            }
            return new NotificationHandle(() => { lock (_messages) { _messages.Remove(message); } });
        }
    }
}
