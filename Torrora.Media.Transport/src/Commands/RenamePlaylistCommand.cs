/*
 * Renames a playlist as two steps run in order: delete the old playlist, then copy the renamed
 * one. Its locations and reserved space are taken from the copy step.
 */
namespace Torrora.Media.Transport.Commands
{
    #region usings

    using Torrora.Common.Filesystem.StreamBuilders;

    #endregion

    public class RenamePlaylistCommand : DataCommand, ICopyCommand
    {
        public RenamePlaylistCommand(IMediaItem sourceMediaItem, DataTransportConnectionManager connectionManager, DeleteCommand deleteCommand, CopyCommandEx copyCommand)
            : base(sourceMediaItem, connectionManager)
        {
            DeleteOldPlaylistCommand = deleteCommand;
            CopyRenamedPlaylistCommand = copyCommand;
        }

        private DeleteCommand DeleteOldPlaylistCommand { get; set; }

        public CopyCommandEx CopyRenamedPlaylistCommand { get; set; }

        public override ILocation LocationA { get { return CopyRenamedPlaylistCommand.LocationA; } }

        public override ILocation LocationB { get { return CopyRenamedPlaylistCommand.LocationB; } }

        internal override DataTransportStatus InternalExecute()
        {
            DataTransportStatus returnStatus = DeleteOldPlaylistCommand.Execute();
            // The copy runs only when the delete succeeds; otherwise the delete's status is
            // returned and no copy is attempted.
            if (returnStatus.IsStatusOk())
            {
                returnStatus = CopyRenamedPlaylistCommand.Execute();
            }

            return returnStatus;
        }

        public long ReservedSpace
        {
            get { return CopyRenamedPlaylistCommand.ReservedSpace; }
        }
    }
}
