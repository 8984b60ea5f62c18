/*
 * Base class for the pages of a wizard that runs either as a device switch or as new-device setup,
 * chosen from the type of the wizard window's context. Pages share the wizard data stored under
 * DeviceSwitchWizardData.Key, along with static members: desktop management, the loader client and
 * the event aggregator. Each constructor overwrites these statics. Each page registers a cleanup
 * command on the global wizard-cancel command, and that cleanup cancels, disconnects and disposes
 * the shared loader client. Dispose removes every registration on that command.
 */
using Microsoft.Practices.Composite.Events;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Model.Events;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View.DeviceSwitchWizard;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Pim;
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using System.Diagnostics.CodeAnalysis;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.Communication;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    public class DeviceSwtichViewModelBase : NavigationViewModel
    {
        //enum wizard type 
        public enum Mode
        {
            /// <summary>
            /// NormalDeviceMode shares SwitchMode's value, so equality checks cannot tell them
            /// apart.
            /// </summary>
            SwitchMode,
            NewDeviceMode,
            // Name the callers use.
            NormalDeviceMode = SwitchMode
        };

        /// <summary>
        /// Instance independent data for the wizard data flow
        /// </summary>
        public BackupRestore.Model.DeviceSwitchWizardData SwitchWizardInternalData { get; private set; }
        public IDeviceSwitchWizardContext DeviceSwitchWizardContext { get; private set; }
        public INewDeviceWizardContext NewDeviceWizardContext { get; private set; }
        public Mode SwitchWizardMode { get; private set; }
        public static IDesktopDeviceManagement DesktopManagement { get; private set; }
        public static ILoaderClient LoaderClient { get; set; }
        
        public static IEventAggregator eventAggregator;

        /// <summary>
        /// The base class of this view, receives the context of the warning window for this view.
        /// </summary>
        /// <param name="wizardWindow">View to set</param>
        public DeviceSwtichViewModelBase(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            // If the context implements both interfaces, switch mode wins. If it implements
            // neither, SwitchWizardMode keeps the default SwitchMode and DesktopManagement keeps
            // its previous static value.
            IDeviceSwitchWizardContext deviceSwitchWizardContext = wizardWindow.Context as IDeviceSwitchWizardContext;
            INewDeviceWizardContext newDeviceWizardContext = wizardWindow.Context as INewDeviceWizardContext;
            if (deviceSwitchWizardContext != null)
            {
                LogService.Logger.Info("Device switch wizard operating in switch mode");
                DeviceSwitchWizardContext = deviceSwitchWizardContext;
                DesktopManagement = DeviceSwitchWizardContext.DesktopDeviceManagement;
                SwitchWizardMode = Mode.SwitchMode;
                DeviceSwitchWizardContext.AutoCancelEnabled = true;
            }
            else if (newDeviceWizardContext != null)
            {
                LogService.Logger.Info("Device switch wizard operating in new device mode");
                NewDeviceWizardContext = newDeviceWizardContext;
                DesktopManagement = NewDeviceWizardContext.DesktopDeviceManagement;
                SwitchWizardMode = Mode.NewDeviceMode;
                NewDeviceWizardContext.AllowDeviceDisconnected = false;
            }

            if (wizardWindow.WizardData.ContainsKey(BackupRestore.Model.DeviceSwitchWizardData.Key))
            {
                // The cast yields null when the stored entry is not DeviceSwitchWizardData, the
                // same as when the key is absent.
                SwitchWizardInternalData = wizardWindow.WizardData[BackupRestore.Model.DeviceSwitchWizardData.Key] as BackupRestore.Model.DeviceSwitchWizardData;
            }
            else
            {
                SwitchWizardInternalData = null;
            }

            IUnityContainer container = DesktopApplication.Resolver;

            // Static, so each new page replaces the aggregator for all pages.
            eventAggregator = container.Resolve<IEventAggregator>();
            
            // register for uninitialize the pim and stop confirmed 
            CleanupCommand = new CommandBase(p=>CleanupExecute(p));
            InternalCommands.WizardCanceledCommand.RegisterCommand(CleanupCommand);
        }

        protected override void Dispose(bool disposing)
        {
            // Removes every command registered on the wizard-cancel command, including those
            // registered by other instances.
            foreach (var cmd in CalneVio.Common.Commands.InternalCommands.WizardCanceledCommand.RegisteredCommands)
            {
                CalneVio.Common.Commands.InternalCommands.WizardCanceledCommand.UnregisterCommand(cmd);
            }

            base.Dispose(disposing);
        }

        #region Wizard Cancel Support
        internal ICommand CleanupCommand { get; set; }

        /// <summary>
        /// Cleanup runs only when the argument is a boolean, whatever its value. The command then
        /// unregisters itself, so one registration triggers cleanup at most once.
        /// </summary>
        internal void CleanupExecute(Object arg)
        {
            if (arg != null)
            {
                if (arg is bool)
                {
                    bool cancel = (bool)arg;

                    //NOTE: The cleanup logic is always called 
                    //for all cases including switch, new device and update software even if they've progressed past the first page.
                    {
                        CleanLoaderClient(true, true);                        
                    }
                }
            }

            InternalCommands.WizardCanceledCommand.UnregisterCommand(CleanupCommand);
        }

        /// <summary>
        /// Static lock so concurrent cleanups from different pages or threads cannot act on the
        /// shared loader client at the same time.
        /// </summary>
        private static object _cleanLoaderLock = new object();

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "all unexpected exception should be caught and recorded")]
        public static void CleanLoaderClient(Boolean cancelled, Boolean finished)
        {
            lock (_cleanLoaderLock)
            {
                if (LoaderClient != null)
                {
                    try
                    {
                        if (cancelled)
                        {
                            LoaderClient.CancelOperation();
                        }
                        LoaderClient.DisconnectDevice();
                        if (finished)
                        {
                            LoaderClient.Dispose();
                            LoaderClient = null;
                        }
                    }
                    catch (LoaderClientException loaderRecoveryException)
                    {
                        // Errors are logged, not rethrown. If one occurs before Dispose,
                        // LoaderClient stays set and a later call will try again.
                        LogService.Logger.ErrorFormat("DeviceWizard exception: detail error = {0} message: {1}", loaderRecoveryException.ErrorCode, loaderRecoveryException.Message);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error("DeviceWizard exception", ex);
                    }
                }
            }
        }
        #endregion
    }
}
