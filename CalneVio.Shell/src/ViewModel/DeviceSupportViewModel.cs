/*
 * Drives the shell's device support tools: generating a report, dumping the file system, factory
 * reset, and switching the radio and debug log level on one USB device. Connect and disconnect
 * events trigger a rescan that keeps a device in _device only when exactly one known device is
 * attached, and every support command's CanExecute depends on that field. Each command wraps one
 * operation method in a DeviceTask, shows it in a modal TaskProgressView, and then reports the
 * outcome in a message dialog. The operation methods obtain the device's support service and pass
 * HandleProgressUpdate as the progress callback; it updates the shared ProgressViewModel and reads
 * the _isCancelled flag that the cancellable tasks set. Successful reports and dumps store their
 * output paths, which enable the two explore commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using System.ServiceModel;
using System.Diagnostics;
using System.IO;

using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Common.View;
using CalneVio.Common.Extensions;
using CalneVio.Common.Dialogs;

using CalneVio.Services.Common;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using CalneVio.Services.Device.Support;

using Microsoft.Practices.Unity;

using LogService = CalneVio.Services.Logging.LogService;
using CalneVio.Services.DeviceManager;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Passes itself into every DeviceTask it creates and implements IDeviceClient for that role.
    /// </summary>
    public class DeviceSupportViewModel : ViewModelBase, IDeviceClient
    {
        #region Constructors

        /// <summary>
        /// Builds the shared progress model, subscribes to device events, creates the commands, and
        /// finally scans for the current device.
        /// </summary>
        public DeviceSupportViewModel()
        {
            _progressViewModel = new ProgressViewModel();
            // The 0..100 range matches HandleProgressUpdate, which multiplies the reported
            // progress by 100.
            _progressViewModel.ProgressMaxValue = 100;
            _progressViewModel.ProgressMinValue = 0;
            _isCancelled = false;
            
            _device = null;

            // Kept so later rescans in DeviceConnectionEventHandler can walk its KnownDevices.
            _deviceManager = DesktopApplication.Resolver.Resolve<IDeviceManager>();

            IEventAggregator evtAgg = DesktopApplication.Resolver.Resolve<IEventAggregator>();
            // Both events share one handler because the handler ignores which device changed and
            // rescans every known device. ThreadOption.UIThread delivers them on the UI thread,
            // where the command requery is raised.
            evtAgg.GetEvent<DeviceConnectedEvent>().Subscribe(DeviceConnectionEventHandler, ThreadOption.UIThread);
            evtAgg.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceConnectionEventHandler, ThreadOption.UIThread);

            // The five device commands share SupportCommandCanExecute, so they are enabled only
            // while _device holds a qualifying device. The two explore commands instead depend on
            // paths stored by earlier successful runs.
            CommandDeviceReport = new CommandBase(p => DeviceReportCommand(), p => SupportCommandCanExecute());
            CommandDeviceFileSystemDump = new CommandBase(p => DeviceFileSystemDumpCommand(), p => SupportCommandCanExecute());
            CommandDeviceResetToFactory = new CommandBase(p => DeviceResetToFactoryCommand(), p => SupportCommandCanExecute());
            // The radio and log-level commands forward the command parameter, which selects enable
            // or disable.
            CommandDeviceEnableRadio = new CommandBase(p => DeviceEnableRadioCommand(p), p => SupportCommandCanExecute());
            CommandDeviceDebugLogLevel = new CommandBase(p => DeviceDebugLogLevelCommand(p), p => SupportCommandCanExecute());
            CommandExploreLogFiles = new CommandBase(p => ExploreLogFilesCommand(), p => ExploreLogFilesCommandCanExecute());
            CommandExploreDumpFile = new CommandBase(p => ExploreDumpFileCommand(), p => ExploreDumpFileCommandCanExecute());
  
            // Resource paths for the success and error icons that are passed to MessageDialogBox.
            _checkmarkImage = "/CalneVio.Common;component/Resources/Checkmark_Frame_32x32.png";
            _errorImage = "/CalneVio.Common;component/Resources/error.png";

            // Seeds _device from the devices already attached, since the subscriptions only cover
            // later connect and disconnect events. It needs _deviceManager, so it has to run after
            // the resolve above.
            DeviceConnectionEventHandler(_deviceManager.CurrentDevice);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The device argument is only logged; the result comes from a full pass over KnownDevices.
        /// With no attached device _device stays null, and with one it holds that device. A second
        /// attached device resets it to null and stops the loop, so two attached devices disable
        /// every support command.
        /// </summary>
        private void DeviceConnectionEventHandler(IDevice device)
        {
            LogService.Logger.InfoFormat("DeviceConnectionEventHandler.", device);
            
            _device = null;
            foreach (IDevice dev in _deviceManager.KnownDevices)
            {
                if (dev.IsAttached)
                {
                    LogService.Logger.InfoFormat("DeviceConnectionEventHandler.  Found device: {0}", dev);
                    if (_device == null)
                        _device = dev;
                    else
                    {
                        LogService.Logger.InfoFormat("DeviceConnectionEventHandler.  Multiple devices connected.");
                        _device = null;
                        break;
                    }
                }
            }

            // Makes WPF query CanExecute again, so the command buttons reflect the new value of
            // _device.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Progress callback handed to the support service. Objects that are not
        /// IDeviceSupportProgress are ignored and answered with true. Once _isCancelled is set it
        /// returns false without touching the UI; otherwise it updates the description and value
        /// and returns true.
        /// </summary>
        private bool HandleProgressUpdate(IProgressInformation progress)
        {
            var info = progress as IDeviceSupportProgress;
            if (info == null)
                return true;

            if (_isCancelled)
                return false;
            
            // Invoke runs the description change on the dispatcher thread and waits for it to
            // finish, because the service may call this callback from another thread. Operations
            // not listed in the switch keep the previous description.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    switch (info.Operation)
                    {
                        // SupportStart shows the connecting text, and Restart shows the text for
                        // waiting on the device.
                        case DeviceSupportTask.SupportStart:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressConnectingToDevice;
                            break;
                        case DeviceSupportTask.Screenshot:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressScreenshot;
                            break;
                        case DeviceSupportTask.Eventlog:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressEventlog;
                            break;
                        case DeviceSupportTask.ModuleList:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressModuleList;
                            break;
                        case DeviceSupportTask.Information:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressDeviceInformation;
                            break;
                        case DeviceSupportTask.FileSystem:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsProgressDeviceFileSystem;
                            break;
                        case DeviceSupportTask.Restart:
                            _progressViewModel.Description = CalneVio.Shell.Resources.Language.SupportToolsWaitForDevice;
                            break;
                    }
                }));

            // Scales and truncates toward zero. For example, 0.5 gives 50 and 0.257 gives 25,
            // which fits the 0..100 range set in the constructor.
            _progressViewModel.ProgressValue = (int)(info.Progress * 100);

            return true;
        }

        /// <summary>
        /// Cancellable flow. The progress window's cancel command calls task.Cancel, and the task's
        /// CancelDelegate sets _isCancelled, which makes the next progress callback return false.
        /// After the window closes, the task state decides the outcome: a cancelled run returns
        /// silently, a failed run shows an error, and otherwise a success dialog links to the
        /// dump's folder.
        /// </summary>
        private void DeviceFileSystemDumpCommand()
        {
            _progressViewModel.Description = CalneVio.Shell.Resources.Language.InitializingDevice;

            // Cleared for each run; otherwise a cancel left over from an earlier task would make
            // the first progress callback of this one return false.
            _isCancelled = false;

            // Every command in this class builds its task with Normal priority, -1 and the USB
            // transport. The task targets whatever _device holds at this moment.
            DeviceTask task = new DeviceTask(CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpTask, _device, 
                                             this, CalneVio.Services.Device.DevicePriority.Normal, -1, CalneVio.Services.Device.TransportType.Usb);
            task.AddDeviceOperation(new DeviceTaskOperation(DeviceFileSystemDumpOperation));
            task.CancelDelegate = () =>
            {
                _isCancelled = true;
            };
            // Replaces the cancel command on the shared ProgressViewModel, so it cancels this task
            // rather than an earlier one.
            _progressViewModel.CancelCommand = new CommandBase(p => task.Cancel());

            _activeTaskViewModel = new TaskViewModel(task, _progressViewModel);
            List<TaskViewModel> taskViewModels = new List<TaskViewModel>();
            taskViewModels.Add(_activeTaskViewModel);

            // The result checks below run after ShowModalWindow returns, when the modal window has
            // closed.
            _activeTaskView = new TaskProgressView(taskViewModels, CalneVio.Shell.Resources.Language.SupportToolsProgressDescription, true, true);
            _activeTaskView.ShowModalWindow();

            if (task.IsCancelled)
            {
                LogService.Logger.DebugFormat("DeviceFileSystemDumpCommand cancelled");
                return;
            }

            if (task.IsFailed)
            {
                // Failures use the stock Hand icon; successes use the checkmark image path.
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpResultErrorHeader,
                                             CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpResultErrorText,
                                             MessageBoxImage.Hand);
            }
            else
            {
                // _deviceDumpFilePath was set by DeviceFileSystemDumpOperation, and the link opens
                // the folder that contains it.
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpResultHeader,
                                             String.Format(CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpResultText, _deviceDumpFilePath),
                                             new MessageDialogBox.Link[] { 
                                                 new MessageDialogBox.Link(CalneVio.Shell.Resources.Language.SupportToolsFileSystemDumpLink,
                                                                           () => ExploreDumpFileCommand(),
                                                                           false)
                                             },
                                             _checkmarkImage);
            }
        }

        /// <summary>
        /// Not cancellable: no CancelDelegate or cancel command is set, the window's last flag is
        /// false, and IsCancelled is not checked. Every run therefore ends in either the error
        /// dialog or the success dialog.
        /// </summary>
        private void DeviceReportCommand()
        {
            _progressViewModel.Description = CalneVio.Shell.Resources.Language.InitializingDevice;

            _isCancelled = false;

            DeviceTask task = new DeviceTask(CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogTask, _device, 
                                             this, CalneVio.Services.Device.DevicePriority.Normal, -1, CalneVio.Services.Device.TransportType.Usb);
            task.AddDeviceOperation(new DeviceTaskOperation(DeviceReportOperation));

            _activeTaskViewModel = new TaskViewModel(task, _progressViewModel);
            List<TaskViewModel> taskViewModels = new List<TaskViewModel>();
            taskViewModels.Add(_activeTaskViewModel);

            _activeTaskView = new TaskProgressView(taskViewModels, CalneVio.Shell.Resources.Language.SupportToolsProgressDescription, true, false);
            _activeTaskView.ShowModalWindow();
            
            if (task.IsFailed)
            {
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogResultErrorHeader,
                                             CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogResultErrorText,
                                             MessageBoxImage.Hand);
            }
            else
            {
                // Shows the folder stored in _deviceReportLogDirectory and links to
                // ExploreLogFilesCommand to open it.
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogResultHeader,
                                             String.Format(CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogResultText, _deviceReportLogDirectory),
                                             new MessageDialogBox.Link[] { 
                                                 new MessageDialogBox.Link(CalneVio.Shell.Resources.Language.SupportToolsGenerateSupportLogLink,
                                                                           () => ExploreLogFilesCommand(),
                                                                           false)
                                             },
                                             _checkmarkImage);
            }
        }

        /// <summary>
        /// objEnable comes from the command parameter. Convert.ToBoolean accepts a bool or a
        /// "True"/"False" string, and a null parameter gives false, which means disable.
        /// </summary>
        private void DeviceEnableRadioCommand(object objEnable)
        {
            _progressViewModel.Description = CalneVio.Shell.Resources.Language.InitializingDevice;

            _isCancelled = false;
            bool enable = Convert.ToBoolean(objEnable);
            DeviceTask task = new DeviceTask(enable ? CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionEnableTask
                                                    : CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionDisableTask, 
                                             _device, 
                                             this, CalneVio.Services.Device.DevicePriority.Normal, -1, CalneVio.Services.Device.TransportType.Usb);
            // The lambda captures enable, so the operation keeps the (device, token) shape that
            // DeviceTaskOperation takes.
            task.AddDeviceOperation(new DeviceTaskOperation((acquiredDevice, token) => DeviceEnableRadioOperation(acquiredDevice, token, enable)));

            _activeTaskViewModel = new TaskViewModel(task, _progressViewModel);
            List<TaskViewModel> taskViewModels = new List<TaskViewModel>();
            taskViewModels.Add(_activeTaskViewModel);

            _activeTaskView = new TaskProgressView(taskViewModels, CalneVio.Shell.Resources.Language.SupportToolsProgressDescription, true, false);
            _activeTaskView.ShowModalWindow();
            
            // The two branches differ only in the result text; the header and icon depend only on
            // task.IsFailed.
            if (enable)
            {
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionResultErrorHeader
                                                          : CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionResultHeader,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionEnableResultErrorText
                                                          : CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionEnableResultText,
                                             task.IsFailed ? _errorImage : _checkmarkImage);
            }
            else
            {
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionResultErrorHeader
                                                          : CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionResultHeader,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionDisableResultErrorText
                                                          : CalneVio.Shell.Resources.Language.SupportToolsWirelessConnectionDisableResultText,
                                             task.IsFailed ? _errorImage : _checkmarkImage);
            }
        }

        /// <summary>
        /// Same flow as DeviceEnableRadioCommand, but it switches the device's debug mode instead
        /// of its radio.
        /// </summary>
        private void DeviceDebugLogLevelCommand(object objEnable)
        {
            _progressViewModel.Description = CalneVio.Shell.Resources.Language.InitializingDevice;

            _isCancelled = false;
            bool enable = Convert.ToBoolean(objEnable);
            DeviceTask task = new DeviceTask(enable ? CalneVio.Shell.Resources.Language.SupportToolsLogLevelEnableTask
                                                    : CalneVio.Shell.Resources.Language.SupportToolsLogLevelDisableTask,
                                             _device, 
                                             this, CalneVio.Services.Device.DevicePriority.Normal, -1, CalneVio.Services.Device.TransportType.Usb);
            task.AddDeviceOperation(new DeviceTaskOperation((acquiredDevice, token) => DeviceDebugLogLevelOperation(acquiredDevice, token, enable)));

            _activeTaskViewModel = new TaskViewModel(task, _progressViewModel);
            List<TaskViewModel> taskViewModels = new List<TaskViewModel>();
            taskViewModels.Add(_activeTaskViewModel);

            _activeTaskView = new TaskProgressView(taskViewModels, CalneVio.Shell.Resources.Language.SupportToolsProgressDescription, true, false);
            _activeTaskView.ShowModalWindow();

            if (enable)
            {
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsLogLevelResultErrorHeader
                                                          : CalneVio.Shell.Resources.Language.SupportToolsLogLevelResultHeader,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsLogLevelEnableResultErrorText
                                                          : CalneVio.Shell.Resources.Language.SupportToolsLogLevelEnableResultText,
                                             task.IsFailed ? _errorImage : _checkmarkImage);
            }
            else
            {
                MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsLogLevelResultErrorHeader
                                                          : CalneVio.Shell.Resources.Language.SupportToolsLogLevelResultHeader,
                                             task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsLogLevelDisableResultErrorText
                                                          : CalneVio.Shell.Resources.Language.SupportToolsLogLevelDisableResultText,
                                             task.IsFailed ? _errorImage : _checkmarkImage);
            }
        }

        /// <summary>
        /// Asks for confirmation before building any task; answering No logs and returns without
        /// touching the device. Like the dump, this task is cancellable, and a cancelled run ends
        /// without a result dialog.
        /// </summary>
        private void DeviceResetToFactoryCommand()
        {
            _progressViewModel.Description = CalneVio.Shell.Resources.Language.InitializingDevice;

            _isCancelled = false;
            
            MessageBoxResult result = MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                                                   CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryWarningHeader,
                                                                   CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryWarningText,
                                                                   MessageBoxImage.Exclamation, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                LogService.Logger.DebugFormat("DeviceResetToFactoryCommand used cancelled operation");
                return;
            }
            
            DeviceTask task = new DeviceTask(CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryTask, _device, 
                                             this, CalneVio.Services.Device.DevicePriority.Normal, -1, CalneVio.Services.Device.TransportType.Usb);
            task.AddDeviceOperation(new DeviceTaskOperation(DeviceResetToFactoryOperation));
            task.CancelDelegate = () =>
            {
                _isCancelled = true;
            };
            _progressViewModel.CancelCommand = new CommandBase(p => task.Cancel());

            _activeTaskViewModel = new TaskViewModel(task, _progressViewModel);
            List<TaskViewModel> taskViewModels = new List<TaskViewModel>();
            taskViewModels.Add(_activeTaskViewModel);

            _activeTaskView = new TaskProgressView(taskViewModels, CalneVio.Shell.Resources.Language.SupportToolsProgressDescription, true, true);
            _activeTaskView.ShowModalWindow();
            
            if (task.IsCancelled)
            {
                LogService.Logger.DebugFormat("DeviceResetToFactoryOperation cancelled");
                return;
            }

            // One dialog covers both outcomes, taking its header, text and icon from
            // task.IsFailed.
            MessageDialogBox.ShowMessage(CalneVio.Shell.Resources.Language.SupportToolsTitle,
                                         task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryResultErrorHeader
                                                       : CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryResultHeader,
                                         task.IsFailed ? CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryResultErrorText
                                                       : CalneVio.Shell.Resources.Language.SupportToolsResetToFactoryResultText,
                                         task.IsFailed ? _errorImage : _checkmarkImage);
        }

        /// <summary>
        /// Task operation. The token arrives with the acquired device and is needed to get the
        /// support service. A failure at that step is logged and rethrown, so the operation ends
        /// before any device call is made.
        /// </summary>
        private void DeviceDebugLogLevelOperation(IDevice acquiredDevice, object token, bool enable)
        {
            IDeviceSupportService service = null;

            try
            {
                service = acquiredDevice.GetDeviceSupportService(token);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("GetDeviceSupportService Exception", ex);
                throw ex;
            }

            service.EnableDebugMode(enable);
        }

        /// <summary>
        /// Same pattern as DeviceDebugLogLevelOperation, calling EnableRadio instead. Neither
        /// passes a progress callback, so HandleProgressUpdate does not drive the progress bar
        /// during these tasks.
        /// </summary>
        private void DeviceEnableRadioOperation(IDevice acquiredDevice, object token, bool enable)
        {
            IDeviceSupportService service = null;

            try
            {
                service = acquiredDevice.GetDeviceSupportService(token);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("GetDeviceSupportService Exception", ex);
                throw ex;
            }

            service.EnableRadio(enable);
        }

        /// <summary>
        /// Passes HandleProgressUpdate, so the reset's progress reaches the shared
        /// ProgressViewModel and the callback answers false after a cancel.
        /// </summary>
        private void DeviceResetToFactoryOperation(IDevice acquiredDevice, object token)
        {
            IDeviceSupportService service = null;

            try
            {
                service = acquiredDevice.GetDeviceSupportService(token);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("GetDeviceSupportService Exception", ex);
                throw ex;
            }

            service.ResetToFactory(HandleProgressUpdate);
        }

        #region Private Device Task Methods

        /// <summary>
        /// Creates a new output folder on the user's desktop and asks the service to write the dump
        /// file into it. The file path is recorded only after the dump returns, so a dump that
        /// throws leaves the previous path and the explore command's state unchanged.
        /// </summary>
        private void DeviceFileSystemDumpOperation(IDevice acquiredDevice, object token)
        {
            IDeviceSupportService service = null;

            try
            {
                service = acquiredDevice.GetDeviceSupportService(token);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("GetDeviceSupportService Exception", ex);
                throw ex;
            }

            string logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            logPath += @"\GallaViaDeviceSupport\DeviceDump-";

            // ToShortDateString follows the current culture and may contain slashes. Turning
            // slashes and backslashes into dots keeps the date inside one folder name instead of
            // creating nested folders.
            string dateString = System.DateTime.Now.ToShortDateString();
            dateString = dateString.Replace(@"\", ".");
            dateString = dateString.Replace(@"/", ".");
            logPath += dateString;

            // Looks for a free name. If the dated folder exists it tries the suffix -(1), then
            // -(2), and so on. Each attempt starts again from the base path, so suffixes never
            // stack into -(1)-(2).
            string logPathUnique = logPath;
            long append = 1;
            while (System.IO.Directory.Exists(logPathUnique))
            {
                logPathUnique = logPath + "-(" + append + ")";
                ++append;
            }

            try
            {
                // CreateDirectory also creates the parent support folder on the desktop if it does
                // not exist yet.
                System.IO.Directory.CreateDirectory(logPathUnique);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error(string.Format("CreateDirectory {0} failed", logPathUnique), ex);
                throw ex;
            }

            // From here on logPathUnique names the dump file inside the new folder rather than the
            // folder itself.
            logPathUnique += @"\DeviceFileSystem.dmp";
            service.DumpDeviceFileSystem(logPathUnique, HandleProgressUpdate);
            _deviceDumpFilePath = logPathUnique;

            // Re-evaluates CanExecute, so the explore-dump command becomes enabled now that a path
            // is stored.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Uses the same folder scheme as the dump, with a DeviceReport- prefix. Here the folder
        /// itself is the result, and its path is what gets stored and shown.
        /// </summary>
        private void DeviceReportOperation(IDevice acquiredDevice, object token)
        {
            IDeviceSupportService service = null;

            try
            {
                service = acquiredDevice.GetDeviceSupportService(token);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("GetDeviceSupportService Exception", ex);
                throw ex;
            }

            string logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            logPath += @"\GallaViaDeviceSupport\DeviceReport-";

            string dateString = System.DateTime.Now.ToShortDateString();
            dateString = dateString.Replace(@"\", ".");
            dateString = dateString.Replace(@"/", ".");
            logPath += dateString;

            string logPathUnique = logPath;
            long append = 1;
            while (System.IO.Directory.Exists(logPathUnique))
            {
                logPathUnique = logPath + "-(" + append + ")";
                ++append;
            }

            try
            {
                System.IO.Directory.CreateDirectory(logPathUnique);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error(string.Format("CreateDirectory {0} failed", logPathUnique), ex);
                throw ex;
            }

            service.DeviceReport(logPathUnique, HandleProgressUpdate);
            // Stored only after DeviceReport returns; the requery below then enables
            // CommandExploreLogFiles.
            _deviceReportLogDirectory = logPathUnique;

            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Private Command Methods

        /// <summary>
        /// A device qualifies only if it is present, uses USB as its default transport, and belongs
        /// to the device class tested here. Anything else disables all five support commands.
        /// </summary>
        private bool SupportCommandCanExecute(IDevice device)
        {
            return (device != null && device.DefaultTransport == TransportType.Usb && device.DeviceClass == DeviceClassType.GallaVia);
        }

        private bool SupportCommandCanExecute()
        {
            return SupportCommandCanExecute(_device);
        }

        /// <summary>
        /// Enabled once a report has completed during this view model's lifetime; nothing in this
        /// class clears the path afterwards.
        /// </summary>
        private bool ExploreLogFilesCommandCanExecute()
        {
            if (String.IsNullOrEmpty(_deviceReportLogDirectory))
                return false;

            return true;
        }

        /// <summary>
        /// Opens Explorer on the report folder. The empty check repeats CanExecute because the
        /// success dialog's link also calls this method directly.
        /// </summary>
        private void ExploreLogFilesCommand()
        {
            if (String.IsNullOrEmpty(_deviceReportLogDirectory))
            {
                return;
            }
            Process.Start("explorer.exe", _deviceReportLogDirectory);
        }

        private bool ExploreDumpFileCommandCanExecute()
        {
            if (String.IsNullOrEmpty(_deviceDumpFilePath))
                return false;

            return true;
        }

        private void ExploreDumpFileCommand()
        {
            if (String.IsNullOrEmpty(_deviceDumpFilePath))
            {
                return;
            }
            // The stored value is the dump file itself, so the folder that contains it is opened
            // instead.
            Process.Start("explorer.exe", Path.GetDirectoryName(_deviceDumpFilePath));
        }

        #endregion
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Bound by the view and assigned once in the constructor.
        /// </summary>
        public ICommand CommandDeviceReport { get; private set; }
        public ICommand CommandDeviceFileSystemDump { get; private set; }
        public ICommand CommandDeviceEnableRadio { get; private set; }
        public ICommand CommandDeviceResetToFactory { get; private set; }
        public ICommand CommandExploreLogFiles { get; private set; }
        public ICommand CommandExploreDumpFile { get; private set; }
        public ICommand CommandDeviceDebugLogLevel { get; private set; }
        #endregion
        
        #region Public IDeviceClient Interface Implementation

        #region Properties

        /// <summary>
        /// Device Client name.
        /// </summary>
        public string
        Name
        {
            // Constant name for this client.
            get { return "DeviceSupportViewModel"; }
        }

        /// <summary>
        /// Device Client status reporting.
        /// </summary>
        public string
        Status
        {
            // Always reports "Running"; the value does not follow any task state.
            get { return "Running"; }
        }

        #endregion

        /// <summary>
        /// Request a context specific value to be loaded that best corresponds to the ID specified.
        /// </summary>
        /// <param name="id">Request context/string ID.</param>
        /// <param name="v">Resulting value to be loaded.</param>
        /// <returns>Boolean value indication success.</returns>
        public bool
        LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // Supplies no context strings: it always returns false and leaves v as it was passed
            // in.
            return false;
        }

        #endregion

        #region Private Data

        #region Private Device Data
        /// <summary>
        /// Null unless exactly one known device is attached; set by DeviceConnectionEventHandler.
        /// </summary>
        private IDevice _device;
        /// <summary>
        /// Shared by every task this view model starts. Each command rewrites its description, and
        /// the cancellable commands replace its cancel command.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        /// <summary>
        /// Hold the view model and window of the most recent task; each command overwrites them.
        /// </summary>
        private TaskViewModel _activeTaskViewModel;
        private TaskProgressView _activeTaskView;

        /// <summary>
        /// Set by successful report and dump operations; a null or empty value disables the
        /// matching explore command.
        /// </summary>
        private string _deviceReportLogDirectory;
        private string _deviceDumpFilePath;
        private IDeviceManager _deviceManager;

        #endregion

        private string _checkmarkImage;
        private string _errorImage;

        /// <summary>
        /// Set by the CancelDelegate of dump and reset tasks and read by HandleProgressUpdate; each
        /// command clears it before it starts.
        /// </summary>
        private bool _isCancelled;

        #endregion
    }
}
