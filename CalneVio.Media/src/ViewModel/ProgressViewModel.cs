using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using Torrora.Common.Utilities;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// View model for the ProgressViewModel, hooks up the cancel command to the controller.
    /// </summary>
    public sealed class ProgressViewModel<T> : ProgressViewModel
        where T : ProgressController
    {
        internal ProgressViewModel()
        {
            // T must have a constructor taking this view model; the as-cast leaves Controller null
            // when the created object is not a T.
            Controller = System.Activator.CreateInstance(typeof(T), this) as T;
            // Fails construction at once rather than on first cancel when no controller could be
            // made.
            Validate.ParamNotNull(Controller, "_controller");
            // Cancel is offered only while CancelEnabled is true.
            CancelCommand = new CommandBase(arg => Controller.Cancel(), arg => CancelEnabled);
        }
        /// <summary>
        /// Gets or sets the progress controller.
        /// </summary>
        /// <value>The progress controller.</value>
        internal T Controller { get;private set;}

        /// <summary>
        /// Disposes the controller and releases the cancel command.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {                
                // The controller is disposed before the cancel command is dropped, so a pending
                // cancel cannot reach a released controller.
                Controller.Dispose();
                CancelCommand = null;
            }

            base.Dispose(disposing);
        }
    }
}
