/*
 * Backs the software-update tab: it creates its own view with itself as data context and reads
 * device state through the owning SoftwareUpdatesViewModel. Error text and visibility change only
 * when UpdateErrorMessage is called. The auto-update setting is not stored here but read and
 * written through shared internal commands, and a registered command raises its change
 * notification when the setting changes elsewhere.
 */
using System;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.SoftwareUpdates.Model;
using CalneVio.SoftwareUpdates.View;

namespace CalneVio.SoftwareUpdates.ViewModel
{
    public class SoftwareUpdatesOperationTabViewModel : ApplicationContentViewModel
    {
        public SoftwareUpdatesOperationTabViewModel(SoftwareUpdatesViewModel deviceSoftwareVM)
        {
            DeviceSoftwareVM = deviceSoftwareVM;
            ViewSource = new SoftwareUpdatesOperationTabView()
            {
                DataContext = this
            };
            // Any change to the auto-download setting, wherever it is made, makes bindings re-read
            // GlobalEnableAutoUpdate through the getter below.
            Common.Commands.InternalCommands.AutoDownloadSoftwareUpdatesValueChanged.RegisterCommand(new CommandBase((p) =>
            {
                OnPropertyChanged("GlobalEnableAutoUpdate");
            }));
        }
        public SoftwareUpdatesViewModel DeviceSoftwareVM { get; private set; }

        private bool _showErrorMessage;
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                if (_showErrorMessage != value)
                {
                    _showErrorMessage = value;
                    OnPropertyChanged("ShowErrorMessage");
                }
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }


        /// <summary>
        /// A running check hides any error; otherwise the error shows only when the device lacks
        /// USB support. For example, a device without USB while no check runs gets ShowErrorMessage
        /// true and the USB-required text.
        /// </summary>
        internal void UpdateErrorMessage()
        {
            if (DeviceSoftwareVM.IsCheckingForSoftwareUpdates)
            {
                ShowErrorMessage = false;
                ErrorMessage = String.Empty;
                return;
            }

            if (!DeviceModel.Device.TransportSupported(TransportType.Usb))
            {
                ShowErrorMessage = true;
                ErrorMessage = CalneVio.SoftwareUpdates.Resources.Language.SoftwareUpdateRequiresUSB;
            }
            else
            {
                ShowErrorMessage = false;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Each get executes the Get command with a fresh parameter object and returns the Enabled
        /// value it fills in; each set passes the value on through the Set command.
        /// </summary>
        public bool GlobalEnableAutoUpdate
        {
            get
            {
                var param = new Common.Commands.InternalCommands.AutoDownloadSoftwareUpdatesParam();
                Common.Commands.InternalCommands.GetAutoDownloadSoftwareUpdates.Execute(param);
                return param.Enabled;
            }
            set
            {
                var param = new Common.Commands.InternalCommands.AutoDownloadSoftwareUpdatesParam();
                param.Enabled = value;
                Common.Commands.InternalCommands.SetAutoDownloadSoftwareUpdates.Execute(param);
            }
        }

        public DeviceSoftwareManagerModel DeviceModel
        {
            get
            {
                return DeviceSoftwareVM.DeviceModel;
            }
        }


        public bool IsNewSoftwareAvailable
        {
            get
            {
                // Reports false while an update is scheduled or running, even when newer software
                // exists.
                return DeviceSoftwareVM.IsNewSoftwareAvailable && !DeviceSoftwareVM.UpdateScheduledOrInProgress; // always not available if an update is about to be performed or is
            }
        }
    }
}
