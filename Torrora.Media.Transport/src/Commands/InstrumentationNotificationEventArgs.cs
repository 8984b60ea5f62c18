/*
 * Carries the CopyInstrumentationNotifications value identifying which copy phase an
 * InstrumentationNotification event marks.
 */
namespace Torrora.Media.Transport.Commands
{
    using System;

    public class InstrumentationNotificationEventArgs : EventArgs
    {
        public InstrumentationNotificationEventArgs(CopyInstrumentationNotifications notification)
        {
            Notifcation = notification;
        }

        public CopyInstrumentationNotifications Notifcation { get; private set; }
    }
}
