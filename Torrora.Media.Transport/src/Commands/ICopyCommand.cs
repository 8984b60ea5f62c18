/*
 * Extends the data command contract with the space a copy reserves and the media item it concerns.
 */
using System;
using Torrora.Common.Diagnostics;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Transport.Commands
{
    public interface ICopyCommand : IDataCommand, IDisposable
    {
        long ReservedSpace { get; }
        IMediaRef MediaItemId { get; }
    }
}
