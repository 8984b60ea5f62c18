/*
 * Read-only view of a transport result: its status message and exception.
 */
using System;

namespace Torrora.Media.Transport
{
    public interface IDataTransportStatus
    {
        DataTransportStatus.StatusMessage Message { get; }
        Exception ExecutionException { get; }
    }
}
