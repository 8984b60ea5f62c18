/*
 * Progress view model for deleting files; the constructor hands its work to a controller built
 * from the updater and the event manager. The cancel command forwards to that controller and can
 * run only while CancelEnabled is true. Disposing releases the controller and drops the command
 * before the base class disposes.
 */
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Controllers;
using CalneVio.Documents.DeleteEvents;

namespace CalneVio.Documents.ViewModel
{
	public class DeleteFileProgressViewModel : Common.ViewModel.ProgressViewModel
	{
		internal DeleteFileProgressViewModel (DeleteFileProgressUpdater deleteFileUpdater, DeleteFileEventManager deleteFileEventManager)
		{
			Controller = new DeleteProgressController (this, deleteFileUpdater, deleteFileEventManager);

			// Create our command and initialize
			CancelCommand = new CommandBase (arg => Controller.Cancel (), arg => CancelEnabled);
			CancelEnabled = true;
		}

		#region Properties

		internal DeleteProgressController Controller
		{
			get;
			private set;
		}

		#endregion

		#region Protected Methods

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				// Runs only on explicit disposal, not on the finalizer path.
				Controller.Dispose ();

				CancelCommand = null;
			}

			base.Dispose (disposing);
		}

		#endregion // Protected Methods
	}
}
