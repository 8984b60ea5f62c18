/*
 * Backs the wizard page where the user names the current device and sets its date and time
 * options. Depending on the wizard context, the page is either the final page or a step before the
 * next one. The constructor takes the device manager's current device, builds a
 * SyncDateTimeViewModel and a GeneralOptionsViewModel for it, and keeps the general options' name
 * in step through WizardDeviceName. When new-device wizard data is present, it registers a command
 * on the shared LaunchDeviceWipeWindow command; that command opens one SwitchWizardFinished window
 * and is unregistered after it runs or when the instance is finalized. Name edits arrive through
 * the static TextChangedCommand, which validates them and drives the error marker and Finish.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Policy;
using CalneVio.Shell.Views;
using CalneVio.Shell.ViewModel;
using Torrora.Common.Filesystem;
using Application = System.Windows.Application;
using Constants = CalneVio.Common.Constants;

namespace CalneVio.Shell.ViewModel.FirstRunWizard
{
    public class DeviceOptionsViewModel : NavigationViewModel
    {
        private IDevice _device;
        private GeneralOptionsViewModel optionsViewModel;
        private string _WizardDeviceName;

        public DeviceOptionsViewModel(WizardWindow wizardWindow)
                    : base(wizardWindow)
        {
            Title = Resources.Language.DeviceOptionsPageTitle;

            // Starts as a middle page; the contexts below can make it final.
            bool isFinalPage = false;

            IDeviceManager deviceManager = DesktopApplication.Resolver.Resolve<IDeviceManager>();
            _device = deviceManager.CurrentDevice;
            LoadOrCreateDeviceSection();
            DateTimeViewModel = new SyncDateTimeViewModel(_device);
            WizardDeviceName = _device.FriendlyName;

            IDesktopDeviceManagement desktopDeviceManagement = null;

            INewDeviceWizardContext wizardContext = wizardWindow.Context as INewDeviceWizardContext;
            if (wizardContext != null)
            {
                // With a new-device context the page is final unless both flags hold: settings
                // were transferred from another device and the context says this is not the final
                // page. For example, transferred true with not-final true gives a middle page, and
                // any other pair gives a final page.
                if (!wizardContext.SettingsTransferredFromAnotherDevice || !wizardContext.DeviceOptionsIsNotFinalPage)
                {
                    isFinalPage = true;
                }

                if (wizardContext.BESIntegrationPreConfig != WizardEnums.BesIntegrationPreConfig.None)
                {
                    CanCancel = false;
                }
            }

            try
            {
                if (wizardContext != null)
                {
                    desktopDeviceManagement = wizardContext.DesktopDeviceManagement;
                }
                else if (wizardContext == null || wizardContext.SettingsTransferredFromAnotherDevice)
                {
                    IDeviceSwitchWizardContext switchWizardContext = wizardWindow.Context as IDeviceSwitchWizardContext;
                    if (switchWizardContext != null)
                    {
                        switchWizardContext.AutoCancelEnabled = true;
                        desktopDeviceManagement = switchWizardContext.DesktopDeviceManagement;
                        isFinalPage = switchWizardContext.DeviceOptionsIsFinalPage;
                    }
                }

                // The wipe command is created only for the new-device wizard type. It captures
                // this wizard data and the device management found above, which may still be null.
                if (wizardWindow.WizardData.ContainsKey(Constants.WizardType.NewDevice))
                {
                    CommonWizardData cwd = wizardWindow.WizardData[Constants.WizardType.NewDevice] as CommonWizardData;
                    LoadDeviceWipeWindowCommand = new CommandBase(arg =>
                    {
                        LoadDeviceWipeWindow(cwd, desktopDeviceManagement);
                    });
                    InternalCommands.LaunchDeviceWipeWindow.RegisterCommand(LoadDeviceWipeWindowCommand);
                }
            }
            catch (Exception ex)
            {
                // Any failure while setting up the wipe command is logged, and the page is still
                // built without it.
                LogService.Logger.Error("Could not setup device wipe for launch!", ex);
            }

            // A final page shows Finish and removes Cancel. Otherwise Next moves on, and Cancel
            // gets its own behaviour only for a native device.
            if (isFinalPage)
            {
                CanFinish = true;
                FinishEnabled = true;
                CanCancel = false;
            }
            else
            {
                NextEnabled = true;
                CanNext = true;
                NextDelegate = () =>
                {
                    WizardWindow.NavigateToAction("Next");
                };

                //Setup the cancel operation for resetting the user
                if (_device.DeviceClass == DeviceClassType.Native)
                {
                    // Logs the device out through whichever context the wizard holds, trying the
                    // device-switch context first; with neither, this delegate does nothing.
                    CancelDelegate = () =>
                    {
                        IDeviceSwitchWizardContext switchWizardContext = wizardWindow.Context as IDeviceSwitchWizardContext;
                        INewDeviceWizardContext newWizardContext = wizardWindow.Context as INewDeviceWizardContext;

                        if (switchWizardContext != null)
                        {
                            switchWizardContext.DesktopDeviceManagement.DeviceLogout(_device);
                        }
                        else if (newWizardContext != null)
                        {
                            newWizardContext.DesktopDeviceManagement.DeviceLogout(_device);
                        }
                    };
                }
            }
            MyGallaViaViewModel myBBViewModel = App.Resolver.Resolve<MyGallaViaViewModel>();
            optionsViewModel = new GeneralOptionsViewModel(_device, myBBViewModel);
            
            // The command is static, so each new instance of this page replaces the command the
            // previous instance set.
            TextChangedCommand = new CommandBase(arg =>
            {
                string DeviceName = arg as string;
                // Only a string that is empty or all whitespace is an error: it shows the marker
                // and disables Finish, and the stored name stays as it was. Any other argument,
                // including null, becomes the new name, hides the marker and enables Finish.
                if (DeviceName != null && string.IsNullOrEmpty(DeviceName.Trim()))
                {
                    ShowDeviceNameError = System.Windows.Visibility.Visible;
                    FinishEnabled = false;
                }
                else
                {
                    WizardDeviceName = DeviceName;
                    ShowDeviceNameError = System.Windows.Visibility.Hidden;
                    optionsViewModel.DeviceName = WizardDeviceName;
                    FinishEnabled = true;
                }
                // ShowDeviceNameError is an auto-property with no notification, so its change is
                // raised here.
                OnPropertyChanged("ShowDeviceNameError");
            });
        }

        ~DeviceOptionsViewModel()
        {
            // Removes this page's command from the shared LaunchDeviceWipeWindow command when the
            // finalizer runs.
            if (LoadDeviceWipeWindowCommand != null)
            {
                InternalCommands.LaunchDeviceWipeWindow.UnregisterCommand(LoadDeviceWipeWindowCommand);
            }
        }

        public override void OnLoaded()
        {
            // Clears the back history when the page loads, so Back cannot return to earlier wizard
            // pages.
            WizardWindow.ClearBackHistory();
        }

        public SyncDateTimeViewModel DateTimeViewModel { get; set; }

        public String WizardDeviceName
        {
            get
            {
                return _WizardDeviceName;
            }
            set
            {
                _WizardDeviceName = value;
                // Keeps the general options name in step with the wizard name on every set; the
                // first set comes before the general options exist, which take the device's name.
                if (optionsViewModel != null)
                {
                    optionsViewModel.DeviceName = value;
                }
                OnPropertyChanged("WizardDeviceName");
            }
        }

        private uint DevicePin
        {
            get
            {
                return _device.PIN;
            }
        }

        private ICommand LoadDeviceWipeWindowCommand { get; set; }
        /// <summary>
        /// Static, so one wipe window at most is tracked across all instances of this page.
        /// </summary>
        private static SwitchWizardFinished window;

        private ConfigurationManager ConfigurationManager
        {
            get
            {
                return App.Resolver.Resolve<ConfigurationManager>();
            }
        }

        public System.Windows.Visibility ShowDeviceNameError { get; set; }

        private void LoadOrCreateDeviceSection()
        {
        }

        private void LoadDeviceWipeWindow(CommonWizardData cwd, IDesktopDeviceManagement DesktopDeviceManagement)
        {
            // Nothing opens unless the wizard data holds a source device that is an IDevice, but
            // the command is unregistered below in every case.
            if (cwd != null && cwd.SourceDevice is IDevice)
            {
                // A loaded window is left alone, so no second window opens. A window that exists
                // but is not loaded is closed and replaced.
                if (window == null || !window.IsLoaded)
                {
                    // Creating the window is marshalled to the UI thread with Invoke, which waits
                    // for the delegate to finish.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            if (window != null)
                            {
                                window.Close();
                                window = null;
                            }
                            window = new SwitchWizardFinished();
                            SwitchWizardFinishedViewModel vm = new SwitchWizardFinishedViewModel(cwd, window, DesktopDeviceManagement);
                            window.DataContext = vm;
                            window.ShowModalWindow(); 
                        }));
                }
            }
            // Unregistering after the first execution means the command runs at most once per
            // registration.
            if (LoadDeviceWipeWindowCommand != null)
            {
                InternalCommands.LaunchDeviceWipeWindow.UnregisterCommand(LoadDeviceWipeWindowCommand);
            }
        }

        public static ICommand TextChangedCommand { get; set; }
    }
};
