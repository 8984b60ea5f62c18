using System.Windows;
using System.Windows.Input;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.ViewModel.WizardSettingsViewModel;
using CalneVio.BackupRestore.ViewModel.DeviceWizard;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Device;
using CalneVio.Common.Commands;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// This view model control the display and options that the user select
    /// when the user is connecting a source device into a wizard.
    /// </summary>
    public class DeviceSwitchOptionsViewModel : DeviceSwtichViewModelBase
    {
        /// <summary>
        /// The four options are static so that NewDeviceSelectionViewModel can read the choices
        /// made on this page without holding a reference to it; each new instance resets all four
        /// to true.
        /// </summary>
        private static bool _copyDeviceFiles;
        private static bool _copyThirdPartyApplications;
        private static bool _backupMediaData;
        private static bool _backupApplicationData;

        private static DeviceSwitchOptionsViewModel deviceSwitchOptionsViewModel;
        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSwitchOptionsViewModel"/> class.
        /// </summary>
        /// <param name="wizardWindow">The wizard window.</param>
        public DeviceSwitchOptionsViewModel(WizardWindow wizardWindow) : base(wizardWindow)
        {
            Title = Language.DeviceSwitchOptionsPageTitle;
            // Every option starts enabled, so a user who presses Next without touching anything
            // copies everything.
            DeviceSwitchOptionsViewModel.CopyDeviceFiles = true;
            DeviceSwitchOptionsViewModel.CopyThirdPartyApplications = true;
            DeviceSwitchOptionsViewModel.BackupMediaData = true;
            DeviceSwitchOptionsViewModel.BackupApplicationData = true;
            CreateCommands();
            CreateNavigationalActions();
            // The last constructed instance is kept in a static field; a second wizard run
            // replaces it and resets the shared options.
            deviceSwitchOptionsViewModel = this;
        }

        #endregion ctors

        #region public properties
        /// <summary>
        /// Gets the show device options.
        /// </summary>
        /// <value>The show device options.</value>
        public Visibility ShowDeviceOptions
        {
            get
            {
                // Loader-switched sources show the device file options, all others show the tablet
                // options; ShowTabletOptions is always the opposite of this.
                return (this.SwitchWizardInternalData.SwitchedByLoaderClient) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the show tablet options.
        /// </summary>
        /// <value>The show tablet options.</value>
        public Visibility ShowTabletOptions
        {
            get
            {
                return (this.SwitchWizardInternalData.SwitchedByLoaderClient) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [copy device files].
        /// </summary>
        /// <value><c>true</c> if [copy device files]; otherwise, <c>false</c>.</value>
        public static bool CopyDeviceFiles
        {
            get { return DeviceSwitchOptionsViewModel._copyDeviceFiles; }
            private set { DeviceSwitchOptionsViewModel._copyDeviceFiles = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [device copy3rd party applications].
        /// </summary>
        /// <value>
        ///	<c>true</c> if [device copy3rd party applications]; otherwise, <c>false</c>.
        /// </value>
        public static bool CopyThirdPartyApplications
        {
            get { return DeviceSwitchOptionsViewModel._copyThirdPartyApplications; }
            private set { DeviceSwitchOptionsViewModel._copyThirdPartyApplications = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [tablet device copy media data].
        /// </summary>
        /// <value>
        ///	<c>true</c> if [tablet device copy media data]; otherwise, <c>false</c>.
        /// </value>
        public static bool BackupMediaData
        {
            get { return DeviceSwitchOptionsViewModel._backupMediaData; }
            private set { DeviceSwitchOptionsViewModel._backupMediaData = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [tablet device copy application data].
        /// </summary>
        /// <value>
        ///	<c>true</c> if [tablet device copy application data]; otherwise, <c>false</c>.
        /// </value>
        public static bool BackupApplicationData
        {
            get { return DeviceSwitchOptionsViewModel._backupApplicationData; }
            private set { DeviceSwitchOptionsViewModel._backupApplicationData = value; }
        }

        #endregion public properties

        #region public commands
        public ICommand CopyDeviceFilesCommand { get; private set; }

        public ICommand CopyThirdPartyApplicationsCommand { get; private set; }

        public ICommand BackupMediaDataCommand { get; private set; }

        public ICommand BackupApplicationDataCommand { get; private set; }

        #endregion public commands

        #region private methods

        /// <summary>
        /// Creates the commands.
        /// </summary>
        private void CreateCommands()
        {
            // Each command only flips its static flag and raises no property change, so the bound
            // control must keep its own checked state in step.
            this.CopyDeviceFilesCommand = new CommandBase(
                param =>
                {
                    DeviceSwitchOptionsViewModel.CopyDeviceFiles = !DeviceSwitchOptionsViewModel.CopyDeviceFiles;
                });

            this.CopyThirdPartyApplicationsCommand = new CommandBase(
                param =>
                {
                    DeviceSwitchOptionsViewModel.CopyThirdPartyApplications = !DeviceSwitchOptionsViewModel.CopyThirdPartyApplications;
                });

            this.BackupMediaDataCommand = new CommandBase(
                param =>
                {
                    DeviceSwitchOptionsViewModel.BackupMediaData = !DeviceSwitchOptionsViewModel.BackupMediaData;
                });

            this.BackupApplicationDataCommand = new CommandBase(
                param =>
                {
                    DeviceSwitchOptionsViewModel.BackupApplicationData = !DeviceSwitchOptionsViewModel.BackupApplicationData;
                });
       }

        /// <summary>
        /// Creates the navigational actions.
        /// </summary>
        private void CreateNavigationalActions()
        {
            this.NavigationActions.Add(
                new CalneVio.Common.ViewModel.CommandViewModel(Language.Next,
                    new CommandBase(
                        param =>
                        {
                            // Only the two flags that belong to the visible option group decide
                            // the route; the hidden group's flags are ignored even though they
                            // stay true.
                            if (this.SwitchWizardInternalData.SwitchedByLoaderClient)
                            {
                                // If the device was switched to backup, copy the MMC & Apps if either is enabled.
                                if (DeviceSwitchOptionsViewModel.CopyDeviceFiles ||
                                    DeviceSwitchOptionsViewModel.CopyThirdPartyApplications)
                                {
                                    // At least one option in the group is on, so the backup step
                                    // is needed.
                                    this.WizardWindow.NavigateToAction("Next");
                                    return;
                                }
                                else
                                {
                                    // Nothing in the group is selected, so the backup step is
                                    // skipped entirely.
                                    this.WizardWindow.NavigateToAction("SkipBackup");
                                    return;
                                }
                            }
                            else
                            {
                                if (DeviceSwitchOptionsViewModel.BackupMediaData ||
                                    DeviceSwitchOptionsViewModel.BackupApplicationData)
                                {
                                    this.WizardWindow.NavigateToAction("Next");
                                    return;
                                }
                                else
                                {
                                    this.WizardWindow.NavigateToAction("SkipBackup");
                                    return;
                                }
                            }
                        }))
            );
        }

        #endregion private methods
    }
}
