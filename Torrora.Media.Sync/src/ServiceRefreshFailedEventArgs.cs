/*
 * Event data that carries why a service refresh failed. The reason is set once in the constructor,
 * since its setter is private.
 */
namespace Torrora.Media.Sync
{
    #region Usings

    using System;

    #endregion

    public class ServiceRefreshFailedEventArgs : EventArgs
    {
        public ServiceRefreshFailedReason Reason
        {
            get;
            private set;
        }

        public ServiceRefreshFailedEventArgs(ServiceRefreshFailedReason reason)
        {
            Reason = reason;
        }
    }
}
