/*
 * Copies a file between two paths on the same device. The source path is wrapped in a
 * StreamLocation, and the base copy runs with its on-device flag set.
 */
using Torrora.Common.Filesystem.StreamBuilders;
using CopyType = Torrora.Common.Filesystem.StreamBuilders.CopyEventArgs.CopyType;

namespace Torrora.Media.Transport.Commands
{
    public class IntraDeviceCopyCommand : CopyCommand
    {
        public IntraDeviceCopyCommand(FileLocation source, FileLocation destination, 
            IMediaRef mediaItemId, DataTransportConnectionManager connectionManager, CopyType copyType)
            : base(new StreamLocation(source.FilePath, (x, y, z) => false), destination, 
                mediaItemId, connectionManager, 0, 
                DataTransport.CopyCommandPolicy.NonCritical, copyType)
        {
        }

        public override DataTransportStatus Execute()
        {
            // Passing true makes the base copy raise an OnDeviceCopy progress event and call
            // CopyTo when the destination is missing. A destination that exists but differs is
            // still streamed through the temporary file.
            return Copy(_source, _destination, _reservedSpace, _policy, true);
        }
    }
}
