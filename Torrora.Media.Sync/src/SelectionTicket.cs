/*
 * A handle for one selection of a media item, whose validity flag can be cleared from another
 * thread; a lock guards each read and write.
 */
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync
{
    public class SelectionTicket
    {
        private bool _isValid;
        private readonly object _validationLock = new object();

        public SelectionTicket(IMediaRef id)
        {
            Id = id;
            // Starts valid. SelectionTicketAgent clears the flag once a newer ticket is issued for
            // the same id.
            _isValid = true;
        }

        public IMediaRef Id { get; private set; }

        public bool IsValid
        {
            get
            {
                lock (_validationLock)
                {
                    return _isValid;
                }
            }
            set
            {
                lock (_validationLock)
                {
                    _isValid = value;
                }
            }
        }
    }
}
