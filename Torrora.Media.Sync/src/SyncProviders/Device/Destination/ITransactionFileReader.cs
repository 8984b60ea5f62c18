/*
 * Maps the media listed in a transaction file to paths on the given drive, and returns the last
 * media id as an out value.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
  public interface ITransactionFileReader
  {
    IDictionary<IMediaRef, IFilePath> FindExistingFiles( IFilePath transactionFilePath, IFolderPath driveLetter, out IMediaRef lastMediaId );
  }
}
