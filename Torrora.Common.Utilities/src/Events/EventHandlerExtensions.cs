using System;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>
    /// Eventer.Raise called on the handler (handler.Raise(sender, e)), as the media transport's BlockableAction does.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void Raise<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs e) where TArgs : EventArgs
        {
            Eventer.Raise(sender, handler, e);
        }
    }
}
