/*
 * Drives the wizard page that offers either adding the connected device or copying from an old
 * one. The constructor takes the device from the new-device wizard context when there is one, and
 * from the device manager otherwise, then starts wizard initialization on a thread pool task.
 * While the task runs, Cancel is disabled and Finish is unavailable. A successful run sets
 * IsInitialized, and a failure is swallowed after Cancel, Finish and IsInitialized are set on the
 * UI thread. Both commands only ask the wizard window to follow a named action.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Tasks;
using Application = System.Windows.Application;

namespace CalneVio.Shell.ViewModel.FirstRunWizard
{
    public class AddCopyDeviceViewModel : NavigationViewModel
    {
        private IDevice _currentDevice;
        private INewDeviceWizardContext _newWizardContext;
        private Task _taskInitialize;
        private bool _deviceSwitchEnabled;
        private bool _isInitialized;
        
        public AddCopyDeviceViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            Title = Resources.Language.AddCopyDevicePageTitle;

            // On by default. It is turned off below when the context forbids switching or any BES
            // pre-configuration is set.
            DeviceSwitchEnabled = true;

            _newWizardContext = wizardWindow.Context as INewDeviceWizardContext;
            if (_newWizardContext != null)
            {
                CurrentDevice = _newWizardContext.NewDevice as IDevice;

                if (!_newWizardContext.AllowDeviceSwitch || _newWizardContext.BESIntegrationPreConfig != WizardEnums.BesIntegrationPreConfig.None)
                {
                    DeviceSwitchEnabled = false;
                }

                // With BES pre-configuration the user cannot cancel, and
                // DetectDeviceConnection below keeps it that way.
                if (_newWizardContext.BESIntegrationPreConfig != WizardEnums.BesIntegrationPreConfig.None)
                {
                    CanCancel = false;
                }
            }
            else
            {
                // Without a new-device context, the page shows whichever device the device manager
                // holds as current.
                IDeviceManager deviceManager = App.Resolver.Resolve<IDeviceManager>();

                CurrentDevice = deviceManager.CurrentDevice;
            }

            CreateCommands();
            DetectDeviceConnection();
        }
        
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                _isInitialized = value;
                OnPropertyChanged("IsInitialized");
            }
        }

        public IDevice CurrentDevice
        {
            get
            {
                return _currentDevice;
            }
            set
            {
                _currentDevice = value;
                OnPropertyChanged("CurrentDevice");
            }
        }

        public bool DeviceSwitchEnabled
        {
            get
            {
                return _deviceSwitchEnabled;
            }
            private set
            {
                _deviceSwitchEnabled = value;
                OnPropertyChanged("DeviceSwitchEnabled");
            }
        }

        public ICommand AddDeviceCommand { get; private set; }
        public ICommand CopyOldDeviceCommand { get; private set; }

        private void CreateCommands()
        {
            // Each command only names an action, "Next" or "CopyOld"; the wizard window decides
            // which page follows.
            AddDeviceCommand = new CommandBase(obj =>
                {
                    WizardWindow.NavigateToAction("Next");
                });

            CopyOldDeviceCommand = new CommandBase(obj =>
                {
                    WizardWindow.NavigateToAction("CopyOld");
                });
        }

        private void DetectDeviceConnection()
        {
            // Allow the user to cancel while thread is running, unless BES pre-configuration is set
            CanCancel = _newWizardContext == null || _newWizardContext.BESIntegrationPreConfig == WizardEnums.BesIntegrationPreConfig.None;
            // Cancel stays offered but disabled until the task ends, and Finish is unavailable
            // while initialization runs.
            CancelEnabled = false;
            CanFinish = false;

            _taskInitialize = new Task("NewDeviceWizardInitialization command", LogService.Logger);
            _taskInitialize.AddOperation(() =>
            {
                // Runs on a thread pool thread. _newWizardContext is passed even when it is null,
                // which happens whenever the wizard context is not a new-device context.
                InternalCommands.NewDeviceWizardInitialization.Execute(_newWizardContext);

                // Set from the worker thread, and only after the initialization command returns
                // without throwing.
                IsInitialized = true;
            });
            _taskInitialize.WhenEnded(() =>
            {
                // Enables Cancel again once the task has ended.
                CancelEnabled = true;
            });
            _taskInitialize.ExceptionDelegate = InitializeExceptionDelegate;
            _taskInitialize.RunOnThreadPool();
        }

        private bool InitializeExceptionDelegate(Exception exception)
        {
            // The delegate is called from the task, so the state change is marshalled to the UI
            // thread. It lets the user leave the page through Cancel or Finish even though
            // initialization failed.
            Dispatcher.Invoke(new Action(() =>
            {
                CanCancel = true;
                CanFinish = true;
                IsInitialized = true;
            }));

            // Do not rethrow, we are done with exceptions
            return false;
        }
    }
};
