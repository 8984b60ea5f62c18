/*
 * Synchronizer that FsdsImportProxy.CreateSynchronizer builds for imports: it hands the providers
 * to FsdsSynchronizer, then sets an FsdsImportCommandGenerator built from the proxy's comparer,
 * helper, progress manager, transaction cache and delete-after-import flag, and sets the import
 * flag.
 */
using Torrora.Media.CommandRunner;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Format;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncProviders.Common;

namespace Torrora.Media.Sync.SyncControllers
{
  internal class FsdsImportSynchronizer : FsdsSynchronizer
  {
    #region Constructor

    public FsdsImportSynchronizer(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider,
      MediaSource mediaSource, AccessorCachedTransactionFiles transactionFileCache,
      IMediaItemComparer fileItemComparer, IFsdsCommandGeneratorHelper commandGeneratorHelper,
      ProgressDataEventManager progressDataEventManager, bool deleteFilesAfterImporting)
      : base(sourceProvider, destinationProvider)
    {
      // A new FileChecksum is created for each synchronizer; every other argument is forwarded
      // unchanged, so deleteFilesAfterImporting reaches only the generator.
      _commandGenerator = new FsdsImportCommandGenerator(sourceProvider,
                                    destinationProvider, mediaSource,
                                    new FileChecksum(), fileItemComparer,
                                    commandGeneratorHelper,
                                    progressDataEventManager,
                                    transactionFileCache,
                                    deleteFilesAfterImporting);
      // Field held by FsdsSynchronizer, set here to mark this instance as an import.
      _import = true;
    }

    #endregion
  }
}
