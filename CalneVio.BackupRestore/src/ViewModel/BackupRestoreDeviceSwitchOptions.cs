using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    internal class BackupRestoreDeviceSwitchOptions : DeviceSwitchOptionViewModel, IDeviceClient, ISchedulerClient
    {
        public BackupRestoreDeviceSwitchOptions(BackupRestoreSwitchParticipant brvm,
                                                DeviceSwitchCoordinatorModel coordinator, 
                                                SwitchBackupOptionsViewModel options)
            :base(Resources.Language.SelectDataTransfer, Resources.Language.SelectDataDescription, options)
        {
            _coordinator = coordinator;
            _backupRestore = brvm;
            _optionsConcrete = options;
            IsOptionContentReady = false;
        }

        /// <summary>
        /// Refreshes the UI.
        /// 
        /// The method sets the completion property to false, so that in case the device has changed or data
        /// has not been obtained yet for the current device, the user cannot advance into the next page.
        /// 
        /// The coordinator's SourceDevice is then passed on to UpdateSourceDevice.
        /// </summary>
        public override void Refresh()
        {
            IsOptionContentReady = false;
            _backupRestore.UpdateSourceDevice(_coordinator.SourceDevice);
        }

        /// <summary>
        /// Performs the preflight checking for the given stage.
        /// 
        /// In the collect data stage, the data categories of the device are loaded and handed to the
        /// options as the new device's data.
        /// 
        /// In the reboot and restore stage, the data categories of a QNX device are loaded as the old
        /// device's data and the options' own preflight check is run. Any other device marks the switch
        /// as a BBOS migration.
        /// </summary>
        /// <param name="operation">The Operation/Stage type, which is Collect Data or Reboot And Restore Data.</param>
        /// <param name="device">The device on which the stage is performed.</param>
        /// <returns></returns>
        public override DeviceSelectionWarning DoPreflightCheck(DeviceSwitchPreflightCheckStage operation, IDevice device)
        {
            // Playbook detection uses a null-conditional, so a null device just leaves the flag
            // false; the stage branches below still dereference the device directly.
            _optionsConcrete.DevicesArePlaybook = device?.FormFactor == DeviceFormFactor.Playbook;

            if (operation == DeviceSwitchPreflightCheckStage.CollectDataStage)
            {
                // The collect stage reads the new device, so its categories become the "new
                // device" side of the options.
                var new_info = new Model.DeviceCategoryLoader();
                new_info.LoadDeviceData(device, true);
                // Both a LOADED state and a non-null list are required; any other state, including
                // one still loading, stops the switch with a warning.
                if (new_info.BackupLoadState == BackupLoadState.LOADED && new_info.DatabaseList != null)
                {
                    _optionsConcrete.SetNewDeviceInfo(new_info, device.PlatformVersion);
                }
                else
                {
                    return new DeviceSelectionWarning() 
                        { 
                            CanContinue = false, 
                            Message = Resources.Language.BackupLoadNoCategories, 
                            Title = Resources.Language.BackupLoadNoCategories
                        };
                }
                // Null means no warning, so the switch can go ahead.
                return null;
            }
            else if (operation == DeviceSwitchPreflightCheckStage.RebootAndRestoreDataStage)
            {
                // Only QNX devices have their categories read here; any other OS is treated as a
                // BBOS migration and gets no category check.
                if (device.OsType == DeviceOsType.QNX)
                {
                    // initialize the categories in the old device
                    var old_info = new Model.DeviceCategoryLoader();
                    old_info.LoadDeviceData(device, true);
                    // Unlike the collect stage, only NO_DATA or a null list stops the switch here,
                    // so other load states still get through.
                    if (old_info.BackupLoadState == BackupLoadState.NO_DATA || old_info.DatabaseList == null)
                    {
                        return new DeviceSelectionWarning()
                        {
                            CanContinue = false,
                            Message = Resources.Language.BackupLoadNoCategories,
                            Title = Resources.Language.BackupLoadNoCategories
                        };
                    }
                    // The old device info has to be set before the options' own preflight check,
                    // since that check runs against both devices.
                    _optionsConcrete.SetOldDeviceInfo(old_info, device.PlatformVersion);
                    var dsw = _optionsConcrete.DoPreflightCheck();

                    // update the categories selected
                    UpdateContentReady();

                    // A handler is added on each call to this stage and never removed, so repeated
                    // preflight checks stack up handlers on the same list.
                    _optionsConcrete.CategoryList.SelectionChanged += (s, e) => { UpdateContentReady(); };

                    return dsw;
                }
                else
                {
                    _optionsConcrete.IsBbosMigration = true;
                }
            }
            return null;
        }

        void UpdateContentReady()
        {
            // The page is ready only when a list exists, something can be selected and at least
            // one category is selected; an empty list keeps the user on this page.
            IsOptionContentReady = _optionsConcrete.CategoryList != null && _optionsConcrete.HasSelectableCategories && _optionsConcrete.CategoryList.HasSelected;
        }

        #region IDeviceClient Members

        /// <summary>
        /// This client supplies no context strings, so the device service falls back to its own
        /// text.
        /// </summary>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        #endregion

        #region IClient Members

        public string Status
        {
            get { return "BackupRestore - BackupRestoreDeviceSwitchOptions"; }
        }

        #endregion

        #region ISchedulerClient Members

        public string Name
        {
            get { return "BackupRestore - BackupRestoreDeviceSwitchOptions"; }
        }

        #endregion

        private readonly BackupRestoreSwitchParticipant _backupRestore;
        private readonly DeviceSwitchCoordinatorModel _coordinator;
        private readonly SwitchBackupOptionsViewModel _optionsConcrete;
    }
}
