using Torrora.Common.Utilities;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Describes base class for all controllers in the Desktop Application.
    /// </summary>
    public abstract class ControllerBase : CalneVio.Common.ControllerBase
    {
        /// <summary>
        /// Initializes a new instance of the ControllerBase class.
        /// </summary>
        internal ControllerBase(ViewModelBase viewModel) : base (viewModel)
        {
            // The base constructor receives viewModel first, so this check runs only after the
            // base type has already used it.
            Validate.ParamNotNull(viewModel, "viewModel");
            // Both services come from the application-wide resolver, so every controller shares
            // the registered instances instead of owning them.
            this.Api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
            this.Notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
            // Only Api is checked. Every derived controller calls GetService on it in its
            // constructor.
            Validate.ParamNotNull(this.Api, "Api");
        }

        /// <summary>
        /// Gets an object that allows plugin to access BMA services.
        /// </summary>
        protected IBBMusicSyncAPI Api
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the global dialog notifier.
        /// </summary>
        protected DialogMessageNotifier Notifier
        {
            get;
            private set;
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }
    }
}
