/*
 * Wires a discovery screen to the two file-system services chosen by its type arguments. The
 * constructor looks up one sync service and one import service and stores them in the base class's
 * SyncService and ImportService.
 */
using CalneVio.Common.ViewModel;
using Torrora.Media.Device;
using CalneVio.Common.Resources;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.ComputerOperations;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;

namespace CalneVio.Media.Controllers.FileSystem
{
    public class FsdsDiscoveryScreenController<TSyncService, TImportService> : MediaDiscoveryScreenController
        where TSyncService : FsdsSyncService
        where TImportService : FsdsImportService
    {
        public FsdsDiscoveryScreenController(DiscoveryScreenViewModelBase viewModel)
            : base(viewModel)
        {
            SyncService = Api.GetService<TSyncService>();
            ImportService = Api.GetService<TImportService>();
        }
    }
}
