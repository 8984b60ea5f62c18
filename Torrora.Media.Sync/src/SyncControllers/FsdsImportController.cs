/*
 * Sync controller for file-system imports that changes one step of SyncController: when
 * destination entries become removal candidates, any whose id still resolves to a file item in the
 * source library is kept off the removal list.
 */
using System.Collections.Generic;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Common;

namespace Torrora.Media.Sync.SyncControllers
{
  public class FsdsImportController : SyncController
  {
    internal FsdsImportController(IProxyFactory proxyFactory, SyncEventManager syncEventManager)
      : base(proxyFactory, syncEventManager)
    {
    }

    protected override IList<IMediaRef> ReconcileFenretoEntriesWithSource(IEnumerable<IMediaRef> fenretoCandidatesForRemoval)
    {
      IList<IMediaRef> returnValue = new List<IMediaRef>(fenretoCandidatesForRemoval);
      // The loop casts each candidate to IntegerMediaId, so a candidate of another type throws;
      // removals go to the copy, not the sequence being enumerated. E.g. candidates {A, B} with A
      // still in the library gives [B].
      foreach (IntegerMediaId candidate in fenretoCandidatesForRemoval)
      {
        IntegerFsdsFileItemId fsdsFileId = candidate as IntegerFsdsFileItemId;
        if (fsdsFileId != null)
        {
          IFsdsFileItem fileItem = SourceProvider.Selector.Source.Library[fsdsFileId] as IFsdsFileItem;
          if (fileItem != null)
          {
            returnValue.Remove(candidate);
          }
        }
      }
      return returnValue;
    }
  }
}
