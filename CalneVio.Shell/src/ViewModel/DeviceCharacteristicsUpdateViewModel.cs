using System;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Services.DeviceManager;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Shown while the device manager fetches new device characteristics (the device reported that the desktop's
    /// model data is out of date); the dialog closes itself when the update arrives, or the user cancels.
    /// </summary>
    internal class DeviceCharacteristicsUpdateViewModel : DesktopDialogViewModel
    {
        private readonly DeviceManager _deviceManager;

        public DeviceCharacteristicsUpdateViewModel(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;

            Buttons.Add(new DialogButton(Resources.Language.Cancel, PromptResult.Cancel));
            Image = "/CalneVio;Component/Resources/info.png";
            Title = Resources.Language.ProductName;
            MessageText = Resources.Language.DeviceCharacteristicUpdateHeader;
            ExplanationText = Resources.Language.DeviceCharacteristicUpdateMessage;
            ShowWaitSpinner = true;

            OnComplete = new CommandBase(p => _deviceManager.DeviceCharacteristicsUpdated -= OnDeviceCharacteristicsUpdated);
            _deviceManager.DeviceCharacteristicsUpdated += OnDeviceCharacteristicsUpdated;
            _deviceManager.UpdateDeviceCharacteristics();
        }

        private void OnDeviceCharacteristicsUpdated(object sender, EventArgs e)
        {
            // The update is reported on a device manager thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Result = PromptResult.Ok;
                if (CloseNow != null)
                {
                    CloseNow(this, null);
                }
            }));
        }
    }
}
