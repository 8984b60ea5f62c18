using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Asks whether to switch to a device that was connected while another device is current: Yes switches, No keeps
    /// the current device. The image shows the transport the device came on.
    /// </summary>
    internal class DeviceDetectedViewModel : DeviceDialogViewModel
    {
        public DeviceDetectedViewModel(IDevice device, string transportImage)
            : base(device)
        {
            Buttons.Add(new DialogButton(Language.Yes, PromptResult.Yes));
            Buttons.Add(new DialogButton(Language.No, PromptResult.No));

            Image = transportImage;
            Title = Resources.Language.ProductName;
            MessageText = Resources.Language.DeviceDetectedPromptHeader;
            ExplanationText = string.Format(Resources.Language.DeviceDetectedPromptMessage, device.FriendlyName);
        }

        /// <summary>
        /// Closes the prompt when the question no longer applies (the device became current by other means).
        /// </summary>
        public void CloseView()
        {
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(this, null);
            }
        }
    }
}
