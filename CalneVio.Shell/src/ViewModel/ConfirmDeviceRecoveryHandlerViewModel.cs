/*
 * Sets up a two-button confirmation dialog for repairing a device, with a warning image and
 * localized title, message and explanation. Choosing Repair yields PromptResult.Update, and Cancel
 * yields PromptResult.Close.
 */
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    class ConfirmDeviceRecoveryHandlerViewModel : DesktopDialogViewModel
    {
        public ConfirmDeviceRecoveryHandlerViewModel(IDevice device)
        {
            // Add the repair and cancel buttons to the window
            Buttons.Add(new DialogButton(Resources.Language.Repair, PromptResult.Update));
            // The Cancel button returns Close rather than a cancel result.
            Buttons.Add(new DialogButton(Resources.Language.Cancel, PromptResult.Close));
            Title = Resources.Language.ProductName;
            // With text and shield sign
            Image = "/CalneVio.Common;component/Resources/warning_black.png";
            // The header text comes first; the explanation below gives the details.
            MessageText = Resources.Language.ConfirmBrickDeviceUpdate;
            ExplanationText = Resources.Language.ConfirmBrickDeviceUpdateDescription;
        }
    }
}
