using System;
using System.Threading;

namespace Torrora.Common.Utilities.Events
{
    /// <summary>
    /// Raises events whose handler may be null (no subscribers): synchronously, each subscriber on
    /// its own pool thread (RaiseParallel), or asynchronously (BeginRaiseInvoke).
    /// </summary>
    public static class Eventer
    {
        public static void Raise(this object sender, EventHandler handler)
        {
            Raise(sender, handler, EventArgs.Empty);
        }

        public static void Raise(this object sender, EventHandler handler, EventArgs e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public static void Raise<TArgs>(this object sender, EventHandler<TArgs> handler, TArgs e) where TArgs : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises a handler of THandlerArgs with args of type TArgs; both types are given by the caller
        /// (Eventer.Raise&lt;A, A&gt;(sender, handler, args)).
        /// </summary>
        public static void Raise<THandlerArgs, TArgs>(object sender, EventHandler<THandlerArgs> handler, THandlerArgs e)
            where THandlerArgs : EventArgs where TArgs : THandlerArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>For handlers of other (sender, args) delegate types.</summary>
        public static void Raise(this object sender, Delegate handler, EventArgs e)
        {
            if (handler != null)
            {
                handler.DynamicInvoke(sender, e);
            }
        }

        /// <summary>Calls every subscriber on its own pool thread and waits until all have returned.</summary>
        public static void RaiseParallel(this object sender, Delegate handler, EventArgs e)
        {
            if (handler == null)
            {
                return;
            }
            Delegate[] subscribers = handler.GetInvocationList();
            using (var done = new CountdownEvent(subscribers.Length))
            {
                foreach (Delegate subscriber in subscribers)
                {
                    Delegate current = subscriber;
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            current.DynamicInvoke(sender, e);
                        }
                        finally
                        {
                            done.Signal();
                        }
                    });
                }
                done.Wait();
            }
        }

        /// <summary>Raises the event on a pool thread and returns at once.</summary>
        public static void BeginRaiseInvoke(this object sender, Delegate handler, EventArgs e)
        {
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(_ => handler.DynamicInvoke(sender, e));
            }
        }
    }
}
