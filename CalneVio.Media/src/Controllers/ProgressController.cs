using System;
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Describes the base class for all controllers in the Desktop Application that display progress bar.
    /// </summary>
    public abstract class ProgressController : ControllerBase
    {
        /// <summary>
        /// Cancels controller's action.
        /// </summary>
        internal abstract void Cancel();

        /// <summary>
        /// Initializes a new instance of the ProgressController class.
        /// </summary>
        /// <param name="viewModel">The view model that the controller interact with.</param>
        protected ProgressController(ProgressViewModel viewModel) : base (viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");
            this.ViewModel = viewModel;
        }
        
        protected ProgressViewModel ViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// The view model is released only on explicit disposal. Derived classes that unsubscribe
        /// before calling base can still reach it until then.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.ViewModel = null;
            }

            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// Represents controller responsible for displaying progress bar while loading list of discovered tracks.
    /// </summary>
    /// <typeparam name="T">The type that denotes type of MusicService - where clause: IMusicService</typeparam>
    public sealed class DiscoveredTracksProgressController<T> : ProgressController where T : class, IMusicService
    {
        private readonly IMusicService _service;

        /// <summary>
        /// Initializes a new instance of the DiscoveredTracksProgressController class.
        /// </summary>
        public DiscoveredTracksProgressController(ProgressViewModel viewModel) : base(viewModel)
        {
            // The service is resolved as MusicService, not as T, so the type argument does not
            // choose which service is used here.
            _service = this.Api.GetService<MusicService>();
            // This subscription is the one removed in Dispose. A controller that is never disposed
            // stays reachable from the service through this handler.
            SubscribeToEvents();
        }

        internal override void Cancel()
        {
            _service.CancelDiscoveredTracksLoad();
        }

        #region IDisposable Overrides
        
        /// <summary>
        /// Unsubscribing comes before base disposal, which clears ViewModel, so a late progress
        /// event does not find a null view model.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion

        #region EventRouting

        /// <summary>
        /// Subscribes the controller to all events des?gned to be listened by this class
        /// </summary>
        private void SubscribeToEvents()
        {
            _service.DiscoveredTracksLoadProgress += DiscoveredTrackLoaded;
        }

        /// <summary>
        /// Discoverd Track has been loaded, incrememnt respective progress bar parts
        /// </summary>
        private void DiscoveredTrackLoaded(object sender, DiscoveredFileStatusArg e)
        {
            // The progress event may arrive off the UI thread, so view model updates are routed
            // through InvokeHandler.
            InvokeHandler(() =>
                                            {
                                                // The maximum is set before the current value, so a
                                                // larger count is never shown against the previous
                                                // maximum.
                                                ViewModel.ProgressMaxValue = e.MaxProgressValue;
                                                ViewModel.ProgressValue = e.CurrentTransferFileCount;
                                                // The resource string is a format with one
                                                // placeholder, which takes the file name.
                                                ViewModel.Description = String.Format(Desktop.Common.Resources.Language.___Moving, e.FileName);
                                            });
        }


        /// <summary>
        /// Unsubscribes the controller from all events des?gned to be listened by this class
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _service.DiscoveredTracksLoadProgress -= DiscoveredTrackLoaded;
        }

        #endregion
    }
}
