/*
 * Adds an import service of type TK beside the base controller's sync service of type T, and
 * decides from both of them whether the feature is available. The same refresh-complete and
 * refresh-failed handlers are attached to both services. On completion, IsFeatureSupported is
 * recomputed from both services' last failure reasons. Derived classes supply the handling for
 * refresh failures.
 */
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    internal abstract class FsdsFeatureController<T,TK> : MediaFeatureController<T> where T : class , IFsdsSyncService where TK : class , IFsdsImportService
    {
        private readonly FeatureViewModelBase _viewModel;

        /// <summary>
        /// The base resolved this service with GetService&lt;T&gt;, so the cast to T holds.
        /// </summary>
        protected T Service { get { return (T)base.Service; } }
        protected TK ImportService { get; set; }

        internal FsdsFeatureController(FeatureViewModelBase viewModel) : base(viewModel)
        {
            _viewModel = viewModel;
            ImportService = Api.GetService<TK>();
            Validate.ParamNotNull(_viewModel, "viewModel");
            // By the time these checks run, the base constructor has already created its commands
            // and subscribed to device events.
            Validate.ParamNotNull(Service, "Service");
            Validate.ParamNotNull(ImportService, "ImportService");

            SubscribeToEvents();
        }

        protected virtual void OnServiceRefreshComplete(object sender, MediaSourceEventArgs e)
        {
            // Both services must pass, whichever one raised the event: a failure reason outside
            // the allowed set on either one marks the feature unsupported.
            InvokeHandler((() => _viewModel.IsFeatureSupported = IsFeatureSupported(Service) && IsFeatureSupported(ImportService)));
        }

        protected abstract void OnServiceRefreshFailed(object sender, ServiceRefreshFailedEventArgs e);

        private static bool IsFeatureSupported(ISyncService service)
        {
            // These four reasons still count as supported; any other reason counts as unsupported.
            return (service.ServiceRefreshFailureReason == ServiceRefreshFailedReason.None ||
                service.ServiceRefreshFailureReason == ServiceRefreshFailedReason.LibraryNotFound ||
                service.ServiceRefreshFailureReason == ServiceRefreshFailedReason.ContentNotSelected ||
                service.ServiceRefreshFailureReason == ServiceRefreshFailedReason.DestinationIsNotReady);
        }

        private void SubscribeToEvents()
        {
            Service.RefreshFailed += OnServiceRefreshFailed;
            Service.RefreshComplete += OnServiceRefreshComplete;

            ImportService.RefreshFailed += OnServiceRefreshFailed;
            ImportService.RefreshComplete += OnServiceRefreshComplete;
        }

        private void UnsubscribeFromEvents()
        {
            Service.RefreshFailed -= OnServiceRefreshFailed;
            Service.RefreshComplete -= OnServiceRefreshComplete;

            ImportService.RefreshFailed -= OnServiceRefreshFailed;
            ImportService.RefreshComplete -= OnServiceRefreshComplete;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }
    }
}
