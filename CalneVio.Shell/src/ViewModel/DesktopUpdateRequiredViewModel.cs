using CalneVio.Common.Dialogs;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The device needs newer desktop software. When an update of this desktop software serves it, Update (which the
    /// caller answers with a check for updates) or Cancel; when it needs a new desktop software, Close only.
    /// </summary>
    internal class DesktopUpdateRequiredViewModel : DeviceDialogViewModel
    {
        public DesktopUpdateRequiredViewModel(IDevice device, bool newDesktopSoftwareRequired)
            : base(device)
        {
            Image = "/CalneVio;Component/Resources/warning.png";
            Title = Resources.Language.ProductName;

            if (newDesktopSoftwareRequired)
            {
                MessageText = Resources.Language.NewDesktopSoftwareNeededHeader;
                ExplanationText = Resources.Language.NewDesktopSoftwareNeededMessage;
                Buttons.Add(new DialogButton(Resources.Language.Close, PromptResult.Close));
            }
            else
            {
                MessageText = Resources.Language.CurrentDeviceNotSupportedHeader;
                ExplanationText = Resources.Language.CurrentDeviceNotSupportedMessage;
                Buttons.Add(new DialogButton(Resources.Language.GetUpdate, PromptResult.Update));
                Buttons.Add(new DialogButton(Resources.Language.Cancel, PromptResult.Cancel));
            }
        }
    }
}
