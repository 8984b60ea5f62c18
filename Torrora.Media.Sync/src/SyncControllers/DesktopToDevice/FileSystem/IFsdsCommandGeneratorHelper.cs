/*
 * Internal, disposable helper used while building file-system sync commands. It checks whether a
 * synced item already has the needed quality on the destination. It queues BbThumb and BbThumb
 * database commands onto a SyncCommands batch through a transport connection manager. It also
 * exposes the transform broker and file transformer, and decides whether a file item can be
 * transferred.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Transport;
using Torrora.Media.CommandRunner;
using Torrora.Media.Sync.SyncProviders.Device.Destination;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem
{
  internal interface IFsdsCommandGeneratorHelper : IDisposable
  {
    bool IsSameQualityOnDestination( ISyncedItem syncInfo, TransformRequired transformRequired );

    /// <summary>
    /// Deselected pictures arrive keyed by IntegerFsdsFileItemId, each with its file path.
    /// </summary>
    void QueueBbThumbDbCommands( BbThumbsHelper bbThumbsHelper, IDictionary<IntegerFsdsFileItemId, IFilePath> deselectedPictures, SyncCommands syncCommands, DataTransportConnectionManager connectionManager );
    void QueueBbThumbCommands( BbThumbsHelper bbThumbsHelper, SyncCommands syncCommands, DataTransportConnectionManager connectionManager );

    ITransformBroker TransformBroker { get; }
    IFileTransformer FileTransformer { get; }
    bool ItemIsTransferrable( IFsdsFileItem fileItem );
  }
}
