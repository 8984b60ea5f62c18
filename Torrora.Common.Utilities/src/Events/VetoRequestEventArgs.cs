using System;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>Arguments of a request that any handler may veto (the media selectors' preview events).</summary>
    public class VetoRequestEventArgs : EventArgs
    {
        public bool IsVetoed { get; private set; }

        public void Veto()
        {
            IsVetoed = true;
        }
    }

    public static class VetoableEventer
    {
        /// <summary>Raises the request; true when no handler vetoed it.</summary>
        public static bool TryRaiseVetoable<TArgs>(this object sender, EventHandler<TArgs> handler, TArgs e)
            where TArgs : VetoRequestEventArgs
        {
            sender.Raise(handler, e);
            return !e.IsVetoed;
        }
    }
}
