using System;
using System.Threading;
using System.Windows.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common
{
    /// <summary>
    /// Base for controllers bound to a view model. Handlers are marshalled onto the view model's
    /// dispatcher and dropped once the controller is disposed.
    /// </summary>
    public abstract class ControllerBase : DisposableBase
    {
        /// <summary>
        /// Create a controller to manage context information for the specified view model.
        /// </summary>
        /// <param name="viewModel">ViewModel object.</param>
        public ControllerBase(ViewModelBase viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");

            ViewModel = viewModel;
        }

        /// <summary>
        /// Invokes a handler that takes no parameter asynchronously
        /// by queuing the call through the UI dispatcher.
        /// </summary>
        /// <param name="method">Method to execute.</param>
        protected void InvokeHandler(ThreadStart method)
        {
            ViewModel.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Disposal is checked when the queued call runs, not when it is queued. Work
                    // queued before disposal is therefore skipped.
                    if ((method != null) && (!IsDisposed))
                    {
                        method();
                    }
                }));
        }

        /// <summary>
        /// Invokes a handler that takes no parameter asynchronously through the UI dispatcher, at
        /// the given priority.
        /// </summary>
        protected void InvokeHandler(ThreadStart method, DispatcherPriority priority)
        {
            ViewModel.Dispatcher.BeginInvoke(priority, new Action(() =>
                {
                    if ((method != null) && (!IsDisposed))
                    {
                        method();
                    }
                }));
        }

        /// <summary>
        /// Synchronously invokes a handler that takes no parameter
        /// through the UI dispatcher.
        /// </summary>
        /// <param name="method">Method to execute.</param>
        protected void SyncInvokeHandler(ThreadStart method)
        {
            // Blocks the caller until the handler has run on the UI thread. The same disposal
            // check applies.
            ViewModel.Dispatcher.Invoke(new Action(() =>
            {
                if ((method != null) && (!IsDisposed))
                {
                    method();
                }
            }));
        }
 
        /// <summary>
        /// Dispose the controller.
        /// </summary>
        /// <param name="isDisposing">Whether the object is disposing.</param>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }

        private ViewModelBase ViewModel { get; set; }
    }
}
