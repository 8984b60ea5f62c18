/*
 * Command that does nothing and always reports Ok; the parameterless form has no media item or
 * connection manager, and both locations are null.
 */
namespace Torrora.Media.Transport.Commands
{
    using Torrora.Common.Filesystem.StreamBuilders;

    public class NullCommand : DataCommand
    {
        public NullCommand()
            : base((IMediaItem)null, null) {}

        public NullCommand(IMediaItem mediaItem, DataTransportConnectionManager connectionManager) : base(mediaItem, connectionManager) {}

        public override ILocation LocationA
        {
            get { return null; }
        }

        public override ILocation LocationB
        {
            get { return null; }
        }

        /// <summary>
        /// Returns Ok directly instead of going through the base class's Execute.
        /// </summary>
        public override DataTransportStatus Execute()
        {
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }

        internal override DataTransportStatus InternalExecute()
        {
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }
    }
}
