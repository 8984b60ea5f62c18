using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using Torrora.Media.Sync;
using JetBrains.Annotations;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// the view model for the sync result
    /// </summary>
    public class SyncResultViewModel : TaskResultViewModel
    {
        /// <summary>
        /// Created once in the constructor and released in Dispose; it receives this instance so it
        /// can fill in the result.
        /// </summary>
        private SyncResultController Controller { get; set; }

        #region Constructors
        
        /// <summary>
        /// Construct an instance of <see cref="SyncResultViewModel"/>
        /// </summary>
        public SyncResultViewModel([NotNull] ISyncResultProvider syncResultProvider)
        {
            Controller = new SyncResultController(this, syncResultProvider);
        }
        #endregion      

        #region Protected

        /// <summary>
        /// Disposes the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The controller is disposed before the base class so it stops updating this view
            // model first.
            if (disposing)
            {
                Controller.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
