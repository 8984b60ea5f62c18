using CalneVio.Common.Dialogs;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Tells the user that the device refused the login until it is set up on the device itself.
    /// </summary>
    internal class DeviceSetupRequiredViewModel : DeviceDialogViewModel
    {
        public DeviceSetupRequiredViewModel(IDevice device)
            : base(device)
        {
            Buttons.Add(new DialogButton(Resources.Language.Ok, PromptResult.Ok));

            Image = "/CalneVio;Component/Resources/warning.png";
            Title = Resources.Language.ProductName;
            MessageText = Resources.Language.DeviceSetupRequiredHeader;
            ExplanationText = Resources.Language.DeviceSetupRequiredMessage;
        }
    }
}
