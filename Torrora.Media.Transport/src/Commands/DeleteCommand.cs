/*
 * Deletes one file or folder through the connection's CommandHelper and returns the helper's
 * status rather than throwing for the failures it maps.
 */
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Database;
using Torrora.Media.Database.Data.Persistence;

namespace Torrora.Media.Transport.Commands
{
    public class DeleteCommand : DataCommand
    {
        /// <summary>
        /// IsReportable is true from the base constructor unless this overload sets it.
        /// </summary>
        public DeleteCommand(ILocation destination, IMediaRef mediaItemId, DataTransportConnectionManager connectionManager, bool isReportable)
            : this(destination, mediaItemId, connectionManager)
        {
            IsReportable = isReportable;
        }

        public DeleteCommand(ILocation destination, IMediaRef mediaItemId, DataTransportConnectionManager connectionManager)
            : base(mediaItemId, connectionManager)
        {
            _destination = destination;
        }

        /// <summary>
        /// Overrides the base Execute, so its cancellation check and default notification do not
        /// run here.
        /// </summary>
        public override DataTransportStatus Execute()
        {
            return CommandHelper.Delete(_destination);
        }

        public override ILocation LocationA { get { return _destination; } }

        public override ILocation LocationB { get { return _destination; } }

        protected readonly ILocation _destination;
    }
}
