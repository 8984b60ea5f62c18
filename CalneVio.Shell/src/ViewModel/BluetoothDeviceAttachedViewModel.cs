using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Defines the ViewModel for the device attached confirmation view
    /// </summary>
    internal class BluetoothDeviceAttachedViewModel : DeviceDialogViewModel
    {

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Device attached</param>
        public BluetoothDeviceAttachedViewModel(IDevice device)
            :base(device)
        {
            // Add the yes and no buttons to the window
            Buttons.Add(new Common.Dialogs.DialogButton(Language.Yes, PromptResult.Yes));
            Buttons.Add(new Common.Dialogs.DialogButton(Language.No, PromptResult.No));

            // With text and shield sign
            Image = "/CalneVio;Component/Resources/bluetooth.png";
            Title = Shell.Resources.Language.ProductName;
            MessageText = Shell.Resources.Language.BluetoothDeviceDetectedHeader;
            ExplanationText = Shell.Resources.Language.BluetoothDeviceDetectedMessage;
        }

        #endregion

        /// <summary>
        /// Close down this window.  This is public so that the window can
        /// call it back.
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
