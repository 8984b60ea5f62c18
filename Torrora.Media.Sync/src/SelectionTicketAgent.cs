/*
 * Hands out selection tickets per media id. Each new ticket clears the valid flag of every earlier
 * ticket still listed for that id. Tickets stay listed until ReleaseTicket removes them, and Count
 * is the number issued minus the number released. One lock covers both the dictionary and the
 * count.
 */
using System.Collections.Generic;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync
{
    public class SelectionTicketAgent
    {
        /// <summary>
        /// Keyed by IMediaRef equality. A per-id list is kept after its last ticket is released and
        /// is reused by the next GetTicket for that id.
        /// </summary>
        private readonly IDictionary<IMediaRef, IList<SelectionTicket>> _activeTickets = new Dictionary<IMediaRef, IList<SelectionTicket>>();
        private readonly object _selectionLock = new object();
        private int _count;

        public SelectionTicket GetTicket(IMediaRef mediaId)
        {
            lock (_selectionLock)
            {
                var ticket = new SelectionTicket(mediaId);
                IList<SelectionTicket> activeTickets;
                if (_activeTickets.TryGetValue(mediaId, out activeTickets))
                {
                    // Invalidated tickets stay in the list, and in Count, until their holders
                    // release them.
                    InvalidateTickets(activeTickets);
                }
                else
                {
                    activeTickets = new List<SelectionTicket>();
                    _activeTickets[mediaId] = activeTickets;
                }
                activeTickets.Add(ticket);
                _count++;

                return ticket;
            }
        }

        /// <summary>
        /// Runs under _selectionLock and takes each ticket's own lock, so the agent lock is always
        /// taken before the ticket lock.
        /// </summary>
        private void InvalidateTickets(IEnumerable<SelectionTicket> ticketsForMediaId)
        {
            foreach (var ticket in ticketsForMediaId)
            {
                ticket.IsValid = false;
            }
        }

        public void ReleaseTicket(SelectionTicket ticket)
        {
            lock (_selectionLock)
            {
                IList<SelectionTicket> tickets;
                if (_activeTickets.TryGetValue(ticket.Id, out tickets))
                {
                    tickets.Remove(ticket);
                    _count--;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_selectionLock)
                {
                    return _count;
                }
            }
        }
    }
}
