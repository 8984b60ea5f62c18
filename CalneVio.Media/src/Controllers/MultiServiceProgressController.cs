/*
 * Coordinates one combined sync across the music, picture and video services and reports its
 * progress through a shared progress view model. SyncMediaCommand and the registered enlistment
 * command both build task view models through HandleSyncEnlistment. That method waits for service
 * startup, lets the global enlist command add its tasks, and adds a multi-sync task when any
 * service has items. The task provider's start and completion events reset the view model and
 * attach or detach the per-service progress handlers, and each progress increment is replayed on a
 * thread pool task. On device connect, a one-shot per-device setting can start a sync
 * automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Converters;
using CalneVio.Media.Events;
using CalneVio.Media.ViewModel;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.PIM;
using Torrora.Media.Sync;
using Torrora.Media.Transport;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Collections;
// (a dead alias of a TaskState type that is in no part was here)
using Torrora.Media.Device;

namespace CalneVio.Media.Controllers
{
    public sealed class MultiServiceProgressController : ProgressController
    {
        /// <summary>
        /// Fixed at construction; Cancel, enlistment and the progress subscriptions all iterate
        /// this list.
        /// </summary>
        private IList<ISyncService> _services;
        /// <summary>
        /// Registered with the composite enlistment command so other callers can collect this
        /// controller's sync task into their own list.
        /// </summary>
        private DelegateCommand<List<TaskViewModel>> _syncEnlistmentCommand;
        private ProgressViewModel<ServiceStartupProgressController> _serviceStartupWaitProgress;

        public MultiServiceProgressController(ProgressViewModel viewModel) : base(viewModel)
        {
            _services = new List<ISyncService>
                            {
                                Api.GetService<MusicService>(),
                                Api.GetService<PictureSyncService>(),
                                Api.GetService<VideoSyncService>()
                            };

            _serviceStartupWaitProgress = new ProgressViewModel<ServiceStartupProgressController>();

            _syncEnlistmentCommand = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);
            DescriptionConverter = new FileSyncStatusDescriptionConverter();

            CreateCommands();
            SubscribeToEvents();
        }

        public ICommand SyncMediaCommand { get; private set; }

        /// <summary>
        /// Asks each service to cancel with the Cancelled reason; the view model is not touched
        /// here.
        /// </summary>
        internal override void Cancel()
        {
            foreach (ISyncService service in _services)
            {
                service.CancelSync(SyncCanceledReason.Cancelled);
            }
        }

        private FileSyncStatusDescriptionConverter DescriptionConverter { get; set; }

        private void OnSyncProgress(object sender, FileSyncStatusEventArgs e)
        {
            // The description is set at once, and the progress bar catches up separately below.
            InvokeHandler(() => ViewModel.Description = DescriptionConverter.Convert(e, null, null, null) as string);

            Task updateProgress = new Task("syncProgressUpdateTask", LogManager.Logger);
            updateProgress.IsVerboseLoggingEnabled = false;
            // The increment is applied one step at a time on a pool thread, so the bar advances
            // gradually, with a one millisecond sleep on every eleventh step. Example: an
            // increment of 25 sleeps at steps 10 and 21.
            updateProgress.AddOperation(new Operation(() =>
            {
                int counter = 0;
                for (int i = 0; i < e.CurrentProgressIncrement; i++)
                {
                    // Each step dispatches its own single increment through InvokeHandler.
                    InvokeHandler(() => ViewModel.ProgressValue++);
                    if (counter == 10)
                    {
                        Thread.Sleep(1);
                        counter = 0;
                    }
                    else
                    {
                        counter++;
                    }
                }
            }));

            updateProgress.RunOnThreadPool();
        }

        private void OnSyncStarted(object sender, MultiSyncStartedEventArgs e)
        {
            Clear();

            // Unsubscribing first keeps each service from holding this handler twice if a second
            // sync starts before the first completes.
            UnsubscribeFromProgressEvents();
            SubscribeToProgressEvents();

            InvokeHandler(() =>
            {
                ViewModel.CancelEnabled = true;
                // The maximum comes from the start event, so the increments from OnSyncProgress
                // count toward this sync's total.
                ViewModel.ProgressMaxValue = e.MaxProgressValue;
            });
        }

        private void OnSyncCompleted(object sender, SyncResult e)
        {
            Clear();

            UnsubscribeFromProgressEvents();

            InvokeHandler(() => ViewModel.CancelEnabled = false);
        }

        /// <summary>
        /// Called on both start and completion, so a previous run's text and values never carry
        /// over.
        /// </summary>
        private void Clear()
        {
            InvokeHandler(() =>
            {
                ViewModel.Description = String.Empty;
                ViewModel.CancelEnabled = false;
                ViewModel.ProgressValue = 0;
                ViewModel.ProgressMaxValue = 0;
            });
        }

        private void CreateCommands()
        {
            // Manual runs pass false, so an empty sync shows the nothing-to-sync message.
            SyncMediaCommand = new CommandBase(arg => ExecuteSyncMedia(false), arg => CanSyncMedia);
        }

        private bool CanSyncMedia
        {
            get
            {
                IGallaViaInfo device = Api.SelectedDevice;
                // Requires both a selected device and a current drive; HandleSyncEnlistment also
                // needs the drive to compute the available storage.
                return (device != null && device.CurrentDrive != null);
            }
        }

        private void ExecuteSyncMedia(bool isAutoSync)
        {
            List<TaskViewModel> tasks = new List<TaskViewModel>();

            // Fills the list passed in; the registered enlistment command calls the same method.
            HandleSyncEnlistment(tasks);

            // Actually launch a window with the sync progress to start syncing.
            if (tasks.Count > 0)
            {
                // The header uses the device manager's current device name, not the selected
                // device checked in CanSyncMedia.
                string headerMessage = String.Format(Language.___SyncDescription, Api.DeviceManager.CurrentDevice.FriendlyName);

                TaskProgressViewModel taskProgressViewModel = new TaskProgressViewModel(tasks, headerMessage);

                var taskProgressView = new TaskProgressView(taskProgressViewModel);

                taskProgressView.ShowModalWindow();
            }
            else if (!isAutoSync)
            {
                var viewModel = new DesktopMessageBoxViewModel();
                viewModel.Image = "/CalneVio.Common;component/Resources/warning.png";
                viewModel.MessageText = Language.NothingToSyncMessage;
                viewModel.ExplanationText = Language.NothingToSyncExplanation;

                Notifier.RaiseDesktopDialogAsync(viewModel, null);                
            }
        }

        private void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
            // Waits for the services to finish starting, if they have not yet, before their state
            // is read.
            _serviceStartupWaitProgress.Controller.WaitForStartupIfNecessary();

            IGallaViaInfo currentDevice = Api.SelectedDevice;
            if (currentDevice == null)
            {
                return;
            }

            // Lets the global enlist command add its tasks to the same list first.
            MediaSyncCommands.EnlistSyncAllCommand.Execute(tasks);

            IList<MultiSyncTaskGroup> multiSyncTaskGroups = new List<MultiSyncTaskGroup>();
            // If any service has items, every service contributes a group, including services with
            // nothing to sync; otherwise no multi-sync task is added.
            if (_services.Any(service => service.HasItemsForSync))
            {
                foreach (var service in _services)
                {
                    MultiSyncTaskGroup taskGroup = service.GetMultiSyncTaskGroup();
                    multiSyncTaskGroups.Add(taskGroup);
                }
            }

            if (multiSyncTaskGroups.Count > 0)
            {
                SyncAllTaskProvider syncAllTaskProvider = new SyncAllTaskProvider();
                // A new provider is created for each enlistment, and its start and completion
                // events drive the progress view model.
                syncAllTaskProvider.SyncStarted += OnSyncStarted;
                syncAllTaskProvider.SyncCompleted += OnSyncCompleted;

                SyncResultViewModel syncResultViewModel = new SyncResultViewModel(syncAllTaskProvider);

                IGallaViaDriveInfo drive = currentDevice.CurrentDrive;
                if (drive != null)
                {
                    // The space the sync may use is free space minus reserved space; for example,
                    // 1000 free and 200 reserved leaves 800.
                    long storage = drive.FreeSpace - drive.ReservedSpace;
                    Task syncTask = syncAllTaskProvider.GetTask(Language.___MultiSyncTaskLabel, multiSyncTaskGroups, storage);

                    tasks.Add(new TaskViewModel(syncTask, ViewModel, syncResultViewModel));
                }
            }
        }

        private void StartAutoSync(object sender, DeviceStatusEventArgs e)
        {
            // Determine if the device was syncing before
            bool autoSync = SimpleConfiguration.GetDeviceSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, e.Device.Pin.ToString(), MediaConfiguration.AutoSyncOnDeviceConnect, false);

            if (autoSync)
            {
                InvokeHandler(() =>
                {
                // Global sync is enabled only when the device supports the music, PIM, picture and
                // video features together.
                if (FeatureUtilities.IsFeatureSupportedByCurrentDevice(Api, 
                     new AndFeatureSupportArbiter(
                         new MusicFeatureSupportArbiter(),
                         new PIMFeatureSupportArbiter(),
                         new PictureFeatureSupportArbiter(),
                         new VideoFeatureSupportArbiter())))
                {
                    MediaSyncAppController.EnableGlobalSyncCommand(true);
                }

                // Resetting the setting to false before syncing makes the automatic sync one-shot,
                // so the next connection will not sync unless the setting is set again.
                SimpleConfiguration.SetDeviceSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, 
                    e.Device.Pin.ToString(), MediaConfiguration.AutoSyncOnDeviceConnect, false);

                // Passing true suppresses the nothing-to-sync dialog for this automatic run.
                ExecuteSyncMedia(true);
                });
            }
        }

        private void SubscribeToProgressEvents()
        {
            foreach (ISyncService service in _services)
            {
                service.SyncProgress += OnSyncProgress;
            }
        }

        private void SubscribeToEvents()
        {
// ReSharper disable DoNotCallOverridableMethodsInConstructor
            Api.DeviceConnected += StartAutoSync;
// ReSharper restore DoNotCallOverridableMethodsInConstructor

            InternalCommands.EnlistSyncAllTasksCommand.RegisterCommand(_syncEnlistmentCommand);
        }

        private void UnsubscribeFromProgressEvents()
        {
            foreach (ISyncService service in _services)
            {
                service.SyncProgress -= OnSyncProgress;
            }
        }

        private void UnsubscribeFromEvents()
        {
            Api.DeviceConnected -= StartAutoSync;

            UnsubscribeFromProgressEvents();

            InternalCommands.EnlistSyncAllTasksCommand.UnregisterCommand(_syncEnlistmentCommand);
        }

        /// <summary>
        /// Detaches from device connect, the progress events and the composite command, and
        /// disposes the startup progress view model this controller owns.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
                _serviceStartupWaitProgress.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
