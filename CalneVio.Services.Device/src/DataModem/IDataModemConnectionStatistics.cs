using System;

namespace CalneVio.Services.Device.DataModem
{
    /// <summary>
    /// DataModem connection statistics interface.
    /// </summary>
    public interface IDataModemConnectionStatistics
    {
        /// <summary>
        /// Gets the total bytes sent.
        /// </summary>
        ulong BytesSent { get; }

        /// <summary>
        /// Gets the total bytes received.
        /// </summary>
        ulong BytesReceived { get; }

        /// <summary>
        /// Gets the total time connected.
        /// </summary>
        TimeSpan TimeConnected { get; }
    }
}
