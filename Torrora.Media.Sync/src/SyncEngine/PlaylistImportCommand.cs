/*
 * Pairs a DeviceImportedPlaylist with a NullCommand that is built from the same media item and
 * connection manager, so the playlist data travels as a command.
 */
namespace Torrora.Media.Sync.SyncEngine {
    using Torrora.Media.Music;
    using Torrora.Media.Transport;
    using Torrora.Media.Transport.Commands;

    internal class PlaylistImportCommand : NullCommand {
        public PlaylistImportCommand(DeviceImportedPlaylist playlist, IMediaItem mediaItem, DataTransportConnectionManager connectionManager)
            : base(mediaItem, connectionManager) {
            this.Playlist = playlist;
        }

        public DeviceImportedPlaylist Playlist { get; set; }
    }
}
