/*
 * Sets up the dialog shown for a device in a failed state. It offers Retry, an Update button only
 * for devices that support serial transport, and Cancel. It also shows a link to the related help
 * page. The explanation text names the software for the device's class. CloseView marks the dialog
 * invalid and raises CloseNow so the window can close.
 */
using System.Windows.Input;
using CalneVio.Common.Commands;
using CalneVio.Shell.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Defines the ViewModel for the DeadDeviceHandlerViewModel window.
    /// </summary>
    internal class DeadDeviceHandlerViewModel : DesktopDialogViewModel
    {

        #region Private Variables
        /// <summary>
        /// LinkCommand provides all the required information to create a LinkView.
        /// </summary>
        private ICommand LinkCommand { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public DeadDeviceHandlerViewModel(IDevice device)
        {
            // Add the retry, update and cancel buttons to the window
            Buttons.Add(new Common.Dialogs.DialogButton(Shell.Resources.Language.Retry, PromptResult.Retry));

            // With serial transport the dialog has three buttons, otherwise two: Retry and Cancel.
            if (device.TransportSupported(TransportType.Serial))
                Buttons.Add(new Common.Dialogs.DialogButton(Shell.Resources.Language.UpdateDevice, PromptResult.Update));

            Buttons.Add(new Common.Dialogs.DialogButton(Shell.Resources.Language.Cancel, PromptResult.Close));

            // The link runs the help-window command with the UpdateDeviceOrPackageInvalid topic.
            LinkCommand = new Common.CommandBase(p => { Common.Commands.ApplicationCommands.HelpWindowCommand.Execute(HelpType.UpdateDeviceOrPackageInvalid); });

            // With text and shield sign
            Image = "/CalneVio.Common;component/Resources/error.png";
            Title = Language.ProductName;
            MessageText = Language.DeadDevicePromptHeader;

            string deviceSofwareName;
            // Handheld and Tablet classes each get their own localized software name. Any other
            // class inserts an empty string into the message format.
            if (device.DeviceClass == DeviceClassType.Handheld)
                deviceSofwareName = Language.BBDeviceSoftware;
            else if (device.DeviceClass == DeviceClassType.Tablet)
                deviceSofwareName = Language.BBTabletSoftware;
            else
                deviceSofwareName = "";
            ExplanationText = string.Format(Language.DeadDevicePromptMessage, deviceSofwareName);

            Links.Add(new LinkViewModel(Language.DeadDevicePromptLink, LinkCommand));
        }

        #endregion

        /// <summary>
        /// Sets IsValid to false first, then raises CloseNow only when a handler is attached.
        /// </summary>
        public void CloseView(bool isComplete)
        {
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(this, null);
            }
        }
    }
}
