using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;
using CalneVio.Common.View;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Common.CommandLoader;
using CalneVio.Common.Extensions;
using CalneVio.Common.DeviceLoader;
using System.Windows;
using Microsoft.Practices.Composite.Events;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// This view model is used in conjunction with NewDeviceConnectControl.
    /// </summary>
    public class NewDeviceConnectViewModel : DeviceSwtichViewModelBase
    {
        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="NewDeviceConnectViewModel"/> class.
        /// </summary>
        /// <param name="wizardWindow">The wizard window.</param>
        public NewDeviceConnectViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            // Disable the auto cancel of the wizard to be able to make the user
            // switch back to the original device if something happens.
            if (this.DeviceSwitchWizardContext != null)
            {
                // Turned off so that losing the source device during the switch leaves the wizard
                // open instead of cancelling it.
                this.DeviceSwitchWizardContext.AutoCancelEnabled = false;
            }

            // Enable the DeviceDisconnected state of the wizard
            if (this.NewDeviceWizardContext != null)
            {
                // The new device may come and go while it is being connected, so the disconnected
                // state must not end the wizard.
                this.NewDeviceWizardContext.AllowDeviceDisconnected = true;
            }

            this.Title = Language.NewDeviceConnectPageTitle;

            this.NextCommand = new CommandBase(
                param =>
                {
                    // No device checks are done here; moving on is left entirely to the wizard's
                    // "Next" action.
                    this.WizardWindow.NavigateToAction("Next");
                });
        }

        /// <summary>
        /// This method is called when the screen is loaded.
        /// </summary>
        public override void OnLoaded()
        {
            // We don't want the user to be able to go back, given that
            // we commit/delete some data as the user goes through the wizard.
            this.WizardWindow.ClearBackHistory();
        }

        #endregion

        #region public properties
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand NextCommand { get; private set; }

        #endregion
    }
}
