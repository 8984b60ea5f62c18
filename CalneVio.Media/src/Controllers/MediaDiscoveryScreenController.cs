using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common.Controllers;
using CalneVio.Common.Discovery;
using CalneVio.Common.ViewModel;
using Torrora.Media.Source;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    public class MediaDiscoveryScreenController : DiscoveryScreenController
    {
        protected IBBMusicSyncAPI Api { get; set; }
        public ISyncService SyncService { get; protected set; }
        public ISyncService ImportService { get; protected set; }

        public MediaDiscoveryScreenController(DiscoveryScreenViewModelBase viewModel)
            : base(viewModel)
        {
            Api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
        }

        protected override void ShowFeature()
        {
            base.ShowFeature();

            // The services are set by subclasses and may be null; each is started only if present.
            if (SyncService != null)
            {
                // reload list of items if the service is not refreshing and has preloaded items.
                SyncService.EnableAndStartUp();
            }

            if (ImportService != null)
            {
                // reload list of items if the service is not refreshing and has preloaded items.
                ImportService.EnableAndStartUp();
            }
        }


        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                SyncService = null;
                ImportService = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
