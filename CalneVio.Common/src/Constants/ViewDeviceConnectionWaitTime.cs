using System;
using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants for ViewDeviceConnection.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
    public static class ViewDeviceConnectionWaitTime
    {
        #region Wait time
        /// <summary>
        /// Client's assumption about the minimum wait time before calling gotoNextview in ViewDeviceConnection
        /// </summary>
        public static TimeSpan MinWaitTime = new TimeSpan(0, 0, 0, 2);
        #endregion
    }
}
