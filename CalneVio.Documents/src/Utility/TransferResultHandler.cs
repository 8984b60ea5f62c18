/*
 * Turns a synchronization result status into a desktop message box and reports whether the status
 * was one it recognizes. TryProcess builds a dialog view model for each error or warning status
 * and passes it to the notifier without waiting on the returned call, then returns true. Cancelled
 * results are accepted without any dialog. Any other status returns false, so the caller can
 * handle it.
 */
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using Torrora.Media.CommandRunner;
using System.Windows;

namespace CalneVio.Documents.Utility
{
	internal sealed class TransferResultHandler
	{
		#region Methods

		internal bool TryProcess (SyncResult syncResult, DialogMessageNotifier notifier)
		{
			// Starts true so each recognized case only needs to break; only the default branch
			// clears it.
			var resultHandled = true;

			switch (syncResult.Status)
			{
			case SyncResultStatus.Error:
				// The error, access-violation and failure cases build the same OK-only,
				// action-required dialog under the errors heading, and differ only in the
				// explanation text.
				DesktopMessageBoxViewModel errorOptions = new DesktopMessageBoxViewModel (MessageBoxButton.OK);
				errorOptions.MessageText = Language.SynchronizationErrorsLabel;
				errorOptions.ExplanationText = Language.DeviceIOWarning;
				errorOptions.Image = "/CalneVio.Common;Component/Resources/error.png";
				errorOptions.SetDialogStyle (DialogStyle.ActionRequired);
				notifier.RaiseDesktopMessageBoxAsync (errorOptions, null);
				break;

			case SyncResultStatus.AccessViolationOnDevice:
				DesktopMessageBoxViewModel options = new DesktopMessageBoxViewModel (MessageBoxButton.OK);
				options.MessageText = Language.SynchronizationErrorsLabel;
				options.ExplanationText = Language.TransferAccessViolationOnDevice;
				options.Image = "/CalneVio.Common;Component/Resources/error.png";
				options.SetDialogStyle (DialogStyle.ActionRequired);
				notifier.RaiseDesktopMessageBoxAsync (options, null);
				break;

			case SyncResultStatus.Failure:
				DesktopMessageBoxViewModel failureOptions = new DesktopMessageBoxViewModel (MessageBoxButton.OK);
				failureOptions.MessageText = Language.SynchronizationErrorsLabel;
				failureOptions.ExplanationText = Language.TransferInteruptedLabel;
				failureOptions.Image = "/CalneVio.Common;Component/Resources/error.png";
				failureOptions.SetDialogStyle (DialogStyle.ActionRequired);
				notifier.RaiseDesktopMessageBoxAsync (failureOptions, null);
				break;

			// Low space is shown as a warning rather than an error, using the warnings heading and
			// the warning icon.
			case SyncResultStatus.NoSpaceOnDevice:
				var noSpaceString = Language.NoSpaceLabel;
				DesktopMessageBoxViewModel noSpaceOptions = new DesktopMessageBoxViewModel (MessageBoxButton.OK);
				noSpaceOptions.MessageText = Language.SynchronizationWarningsLabel;
				noSpaceOptions.ExplanationText = noSpaceString;
				noSpaceOptions.Image = "/CalneVio.Common;Component/Resources/warning.png";
				noSpaceOptions.SetDialogStyle (DialogStyle.ActionRequired);
				notifier.RaiseDesktopMessageBoxAsync (noSpaceOptions, null);
				break;

			case SyncResultStatus.Cancelled:
				// No need to display any message box here, transfers are
				// only cancelled by the user.
				break;

			// Statuses not listed here show no dialog and report false.
			default:
				resultHandled = false;
				break;
			}

			return resultHandled;
		}

		#endregion // Methods
	}
}
