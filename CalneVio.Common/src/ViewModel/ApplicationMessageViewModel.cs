/*
 * Holds one application message for display: its icon, text and sender, fixed at construction, and
 * a read flag callers can change.
 */
namespace CalneVio.Common.ViewModel
{
    public sealed class ApplicationMessageViewModel : ViewModelBase
    {
        public ApplicationMessageViewModel(string icon, string message, string messageSender)
        {
            Icon = icon;
            Message = message;
            MessageSender = messageSender;
            HasBeenRead = false;
        }

        public string MessageSender { get; private set; }

        public string Message { get; private set; }

        public string Icon { get; private set; }

        /// <summary>
        /// Unlike the other properties, this one is publicly settable and raises no change
        /// notification.
        /// </summary>
        public bool HasBeenRead { get; set; }
    }
}
