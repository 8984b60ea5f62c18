using System;
using System.Threading;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A lock shared by every process that uses the same name (Torrora.Media.DataAccess AlbumArtInfoLock): making one waits
    /// until no other holder is left, disposing it lets the next one in.
    /// </summary>
    public class NamedEventLock : IDisposable
    {
        private readonly EventWaitHandle _event;
        private bool _released;

        public NamedEventLock(string name)
        {
            // A free lock is a signalled auto-reset event: the first waiter takes the signal.
            _event = new EventWaitHandle(true, EventResetMode.AutoReset, name);
            _event.WaitOne();
        }

        public void Dispose()
        {
            if (_released)
            {
                return;
            }
            _released = true;
            _event.Set();
            _event.Dispose();
        }
    }
}
