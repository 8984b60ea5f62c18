/*
 * Dialog view model telling the user that adding this device needs a USB connection, offering only
 * a Cancel button. CloseView marks the dialog invalid and raises CloseNow when it has a handler,
 * so code can dismiss the dialog without the button.
 */
using CalneVio.Services.Device;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;

namespace CalneVio.Shell.ViewModel
{
    class NewDeviceUsbRequiredViewModel : DeviceDialogViewModel
    {
        #region Constructor

        public NewDeviceUsbRequiredViewModel(IDevice device)
            : base(device)
        {
            Buttons.Add(new DialogButton(Language.Cancel, PromptResult.Cancel));

            Image = @"/CalneVio;Component/Resources/warning.png";

            Title = Resources.Language.ProductName;
            MessageText = Resources.Language.NewDeviceUsbRequiredHeader;
            ExplanationText = Resources.Language.NewDeviceUsbRequiredPrompt;
        }
        #endregion


        public void CloseView()
        {
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(this, null);
            }
        }
    }
};
