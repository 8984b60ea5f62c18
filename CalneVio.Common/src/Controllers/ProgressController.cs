namespace CalneVio.Common.Controllers
{
    using System;

    using Torrora.Common.Utilities;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// Base for controllers of a progress view whose operation can be cancelled.
    /// </summary>
    public abstract class ProgressController : ControllerBase
    {
        #region Constructors

        /// <summary>
        /// Create a new Progress Controller
        /// </summary>
        protected ProgressController(ProgressViewModel viewModel)
            : base(viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");
            ViewModel = viewModel;
        }
        #endregion

        #region Public Abstract Methods

        /// <summary>
        /// Cancel the backup/restore action
        /// </summary>
        public abstract void Cancel();

        #endregion 

        #region Protected Properties
        /// <summary>
        /// Gets/Sets the ViewModel object for the current working.
        /// </summary>
        protected ProgressViewModel ViewModel { get; private set; }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="isDisposing">Whether or not this object is disposing.</param>
        protected override void Dispose(bool isDisposing)
        {
            // no unmanaged resources.
            if (isDisposing)
            {
                // ViewModel is null after disposal, so derived members must not use it afterwards.
                ViewModel = null;
            }

            base.Dispose(isDisposing);
        }
        #endregion
    }
}
