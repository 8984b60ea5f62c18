/*
 * Progress callback with the source path, total and current file counts, and a status message.
 */
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncProviders
{
  public delegate void NotifySyncProgress( string sourcePath, int totalTransferFileCount, int currentTransferFileCount, DataTransportStatus.StatusMessage statusMessage );
}
