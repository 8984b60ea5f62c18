/*
 * Shared inputs for sync set size work: root folders, which callers may replace, the file size
 * calculator, assigned paths, a recent size info cache and the device capability.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Components.Filter.Music;

namespace Torrora.Media.Sync.SyncSets.Components
{
  public interface ISyncSetContext
  {
    IList<IFolderPath> RootFolders { get; set; }
    IFileSizeCalculator FileSizeCalculator { get; }
    IDestinationAssignedPaths AssignedPaths { get; }
    IRecentInfoCache SizeInfoCache { get; }
    ICapability Capability { get; }
  }
}
