/*
 * A copy-progress view model that creates a CopyProgressController over the given command queue
 * and sync events. It exposes a Cancel command that calls the controller.
 */
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Controllers;
using Torrora.Media.CommandRunner;

namespace CalneVio.Documents.ViewModel
{
    public sealed class ProgressViewModel : Common.ViewModel.ProgressViewModel
    {
        internal ProgressViewModel( SyncCommands commandQueue, Torrora.Media.CommandRunner.SyncEvents.SyncEventManager syncEventManager )
        {
            Controller = new CopyProgressController( this, commandQueue, syncEventManager );
            // Cancel is allowed only while CancelEnabled is true, and that is set after the
            // command exists.
            CancelCommand = new CommandBase( arg => Controller.Cancel(), o => CancelEnabled );
            CancelEnabled = true;
        }

        internal CopyProgressController Controller { get; private set; }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
				// Releases the controller and drops the command reference.
				Controller.Dispose();
                CancelCommand = null;
            }
            base.Dispose( disposing );
        }
    }
}
