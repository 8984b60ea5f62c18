/*
 * Contract for a transport command: Execute performs it and returns its status, while LocationA
 * and LocationB expose its two ends, in MoveCommand the source and destination.
 */
using System;
using Torrora.Common.Diagnostics;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Transport.Commands
{
    public interface IDataCommand : IDisposable
    {
        String Id { get; }
        ILocation LocationA { get; }
        ILocation LocationB { get; }
        CommandHelper CommandHelper { get; }
        DataTransportStatus Execute();
        bool IsReportable { get; }
    }
}
