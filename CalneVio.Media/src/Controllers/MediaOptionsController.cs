/*
 * Keeps the media options screen's two view models in step with the music, picture and video
 * services, the mobile sync server and the selected device, and writes the user's choices back.
 * The constructor resolves the services and subscribes to device, service-refresh, configuration
 * and waiting-state events; Initialize then loads every option and builds the view model's
 * commands. Loading reads service and configuration values into the view models. ApplyChanges
 * compares each view model value with its service, writes only the differences, and passes the
 * resulting changed flags to Api.RefreshControllers. Dispose removes every subscription made at
 * construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Helpers;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.View;
using CalneVio.Media.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Transport;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Owns no UI of its own: it fills MediaOptionsViewModel and WifiMediaOptionsViewModel, and the
    /// view reaches back through MediaOptionsViewModel.Controller and the commands assigned in
    /// CreateCommands. The Wi-Fi view model is also handed to the base class.
    /// </summary>
    public class MediaOptionsController : ControllerBase
    {
        /// <summary>
        /// Built over the music service. Its EnableWaitingState and EnableNormalState events toggle
        /// WifiMediaOptionsViewModel.IsMusicSourceLoaded, so the Wi-Fi options follow whether the
        /// music source is loaded.
        /// </summary>
        private readonly WifiServerWaitingStateHelper _taskWaitingStateHelper;

        /// <summary>
        /// Throws through Validate.ParamNotNull when either view model or any of the five services
        /// is null; MobileSyncServer is resolved without such a check. SubscribeToEvents runs last
        /// because its handlers and the waiting-state helper need the services already in place.
        /// Options are not loaded and commands stay unassigned until Initialize is called.
        /// </summary>
        public MediaOptionsController(MediaOptionsViewModel mediaOptionsViewModel, WifiMediaOptionsViewModel wifiMediaOptionsViewModel)
            : base(wifiMediaOptionsViewModel)
        {
            MediaOptionsViewModel = mediaOptionsViewModel;
            Validate.ParamNotNull(MediaOptionsViewModel, "MediaOptionsViewModel");

            WifiMediaOptionsViewModel = wifiMediaOptionsViewModel;
            Validate.ParamNotNull(WifiMediaOptionsViewModel, "WifiMediaOptionsViewModel");

            // Gives the view model a way back to this controller, for example to
            // ConfirmDriveChange and CanDeleteMedia.
            MediaOptionsViewModel.Controller = this;

            //Bind to singleton instances of entities accessed frequently going forward, so we don't constantly have to look up singletons.
            MusicService = Api.GetService<MusicService>();
            Validate.ParamNotNull(MusicService, "MusicService");

            PictureImportService = Api.GetService<PictureImportService>();
            Validate.ParamNotNull(PictureImportService, "PictureImportService");

            PictureSyncService = Api.GetService<PictureSyncService>();
            Validate.ParamNotNull(PictureSyncService, "PictureSyncService");

            VideoSyncService = Api.GetService<VideoSyncService>();
            Validate.ParamNotNull(VideoSyncService, "VideoSyncService");

            VideoImportService = Api.GetService<VideoImportService>();
            Validate.ParamNotNull(VideoImportService, "VideoImportService");

            MobileSyncServer = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();

            // Created before SubscribeToEvents, which attaches to its two events.
            _taskWaitingStateHelper = new WifiServerWaitingStateHelper(MusicService);

            SubscribeToEvents();
        }

        /// <summary>
        /// Must follow construction before the view is used. RefreshOptions fills the view models
        /// and CreateCommands assigns every command, and no command exists until this runs.
        /// </summary>
        internal void Initialize()
        {
            RefreshOptions();
            CreateCommands();
        }

        /// <summary>
        /// Serves as the CanExecute test of DeleteMediaCommand, so deletion is offered only while a
        /// drive is selected in the drop-down.
        /// </summary>
        public bool CanDeleteMedia
        {
            get { return (MediaOptionsViewModel.SelectedDrive != null); }
        }

        #region Local Properties

        //The controller keeps around more descriptive properties that the view model must remain slave to.
        private MediaOptionsViewModel MediaOptionsViewModel { get; set; }
        private WifiMediaOptionsViewModel WifiMediaOptionsViewModel { get; set; }
        /// <summary>
        /// Per-device setting object for the selected device's auto-sync flag, read in
        /// LoadDeviceOptions. It is null while no device is selected, and AutoSyncSettingCommand is
        /// disabled in that state.
        /// </summary>
        private ConfigurationSetting AutoSyncOnDeviceConnect { get; set; }

        /// <summary>
        /// Resolved in the constructor and read by loading, applying, the drive-change dialog and
        /// the remote-sync handler.
        /// </summary>
        private IMobileMediaSyncServer MobileSyncServer { get; set; }
        #endregion

        /// <summary>
        /// Reloads every section from its service and configuration, discarding any unapplied edits
        /// in the view models. Called on initialization, on a configuration revert, and when a
        /// device connects or disconnects.
        /// </summary>
        private void RefreshOptions()
        {
            LoadMusicOptions();
            LoadPictureOptions();
            LoadVideoOptions();
            LoadDeviceOptions();
        }

        #region Music

        /// <summary>
        /// The music source list is rebuilt first, then the service's default source replaces
        /// whatever RefreshMusicSources chose. After a full load the selection therefore reflects
        /// the service and not the previous view model value.
        /// </summary>
        private void LoadMusicOptions()
        {
            RefreshMusicSources();

            IMusicService musicService = Api.GetService<MusicService>();
            InvokeHandler(() => { MediaOptionsViewModel.SelectedMusicSource = musicService.DefaultMusicSource; });

            // Stored per computer and defaulting to true when no value has been saved; written
            // back on every ApplyChanges.
            MediaOptionsViewModel.LaunchiTunesForAlbumArt = SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.PerComputer, MediaConfiguration.LaunchiTunesForAlbumArt, true);

            // Both Wi-Fi flags come straight from the mobile sync server's device configuration,
            // so the checkbox starts at the server's current state for the current device.
            WifiMediaOptionsViewModel.RemoteMusicEnabled = MobileSyncServer.DeviceConfiguration.IsCurrentDeviceEnabled();
            WifiMediaOptionsViewModel.IsRemoteMediaSupported = MobileSyncServer.DeviceConfiguration.IsCurrentDeviceSupported();
        }

        /// <summary>
        /// Refresh the dropdown options for music source.
        /// </summary>
        private void RefreshMusicSources(object sender, MediaSourceEventArgs e)
        {
            RefreshMusicSources();
        }

        /// <summary>
        /// Rebuilds the drop-down list and reconciles the selection in one pass over
        /// Api.GetMusicSources. Only AppData and MediaFolder are offered as choices, whatever else
        /// the API reports.
        /// </summary>
        private void RefreshMusicSources()
        {
            InvokeHandler(() =>
            {
                MediaOptionsViewModel.MusicSources.Clear();

                MediaSource firstMusicSource = MediaSource.Invalid;

                // Example: the API returns an unlisted source, then MediaFolder, then AppData, and
                // AppData is already selected. MediaFolder becomes the fallback at the second
                // entry, then AppData replaces it at the third because it matches the selection,
                // so the result is AppData. With nothing selected, MediaFolder would remain. A
                // selected source meets the second half of the test even when it is not one of the
                // two listed sources.
                foreach (KeyValuePair<MediaSource, DataSourceStatus> musicSource in Api.GetMusicSources())
                {
                    if (musicSource.Key == MediaSource.AppData || musicSource.Key == MediaSource.MediaFolder)
                    {
                        MediaOptionsViewModel.MusicSources.Add(musicSource.Key);
                    }

                    // The first listed source becomes the fallback, and the source already selected
                    // replaces it if the API still reports it, so the user's choice survives a refresh.
                    // Only the two sources added to the list can become the fallback.
                    if ((firstMusicSource == MediaSource.Invalid && (musicSource.Key == MediaSource.AppData || musicSource.Key == MediaSource.MediaFolder)) ||
                        musicSource.Key == MediaOptionsViewModel.SelectedMusicSource)
                    {
                        firstMusicSource = musicSource.Key;
                    }
                }

                // Stays MediaSource.Invalid when the API returns neither listed source and not the selected one.
                MediaOptionsViewModel.SelectedMusicSource = firstMusicSource;
            });
        }

        #endregion Music

        #region Photos

        /// <summary>
        /// Filter visibility is read directly; the path and compression values go through the same
        /// refresh methods the service events use.
        /// </summary>
        private void LoadPictureOptions()
        {
            MediaOptionsViewModel.IsCameraPicturesOnlyVisible = PictureImportService.IsOnlyCameraItemsVisible;

            RefreshPictureImportPath();
            RefreshPictureCompressionSetting();
        }

        /// <summary>
        /// Handlers for the services' RefreshComplete events each wrap their refresh in
        /// InvokeHandler before touching the view model. The parameterless overloads are also
        /// called directly during loading. The music handler above needs no wrapper because its
        /// parameterless overload already does this.
        /// </summary>
        private void RefreshPictureImportPath(object sender, MediaSourceEventArgs e)
        {
            InvokeHandler(() => RefreshPictureImportPath());
        }

        private void RefreshPictureImportPath()
        {
            MediaOptionsViewModel.PictureImportFolder = PictureImportService.ImportPath;
        }

        private void RefreshPictureCompressionSetting(object sender, MediaSourceEventArgs e)
        {
            InvokeHandler(RefreshPictureCompressionSetting);
        }

        private void RefreshPictureCompressionSetting()
        {
            MediaOptionsViewModel.IsPictureCompressionOn = PictureSyncService.IsOptimizationOn;
        }

        #endregion Photos

        #region Videos

        private void LoadVideoOptions()
        {
            MediaOptionsViewModel.IsCameraVideosOnlyVisible = VideoImportService.IsOnlyCameraItemsVisible;

            RefreshVideoImportPath();
            RefreshVideoTranscodeSettings();
        }

        private void RefreshVideoImportPath(object sender, MediaSourceEventArgs e)
        {
            InvokeHandler(() => RefreshVideoImportPath());
        }

        private void RefreshVideoImportPath()
        {
            MediaOptionsViewModel.VideoImportFolder = VideoImportService.ImportPath;
        }

        private void RefreshVideoTranscodeSettings(object sender, MediaSourceEventArgs e)
        {
            InvokeHandler(() => RefreshVideoTranscodeSettings());
        }

        /// <summary>
        /// ApplyChanges compares these two view model values with the service again to decide
        /// whether the transcode settings changed.
        /// </summary>
        private void RefreshVideoTranscodeSettings()
        {
            // This depends on video quality service, and preset quality values, specifically being an int, and matching optimize settings.
            MediaOptionsViewModel.VideoBitrate = VideoSyncService.VideoBitrate;
            MediaOptionsViewModel.IsVideoTranscodingOn = VideoSyncService.IsOptimizationOn;
        }

        /// <summary>
        /// These five service references are set once in the constructor and used by loading,
        /// applying, deleting and the refresh subscriptions. SubscribeToEvents and
        /// UnsubscribeFromEvents depend on them pointing at the same instances.
        /// </summary>
        internal IMusicService MusicService { get; set; }

        internal PictureSyncService PictureSyncService { get; set; }

        internal VideoSyncService VideoSyncService { get; set; }

        internal PictureImportService PictureImportService { get; set; }

        internal VideoImportService VideoImportService { get; set; }

        #endregion Videos

        #region Device Options

        /// <summary>
        /// Everything is reset to the no-device state first. A missing device, or a device with no
        /// current drive, therefore leaves device options unsupported, the drive list empty and
        /// auto-sync off. Each later step only turns on what the selected device provides.
        /// </summary>
        private void LoadDeviceOptions()
        {
            InvokeHandler(() =>
            {
                AutoSyncOnDeviceConnect = null;
                UpdateIsUsbDriveMounted(false);
                MediaOptionsViewModel.IsDeviceOptionsSupported = false;
                MediaOptionsViewModel.AutoSyncOnDeviceConnect = false;
                MediaOptionsViewModel.Drives.Clear();

                IGallaViaInfo selectedDevice = Api.SelectedDevice;
                if (selectedDevice != null)
                {
                    if (selectedDevice.CurrentDrive != null)
                    {
                        UpdateIsUsbDriveMounted(true);
                        MediaOptionsViewModel.IsDeviceOptionsSupported = true;

                        // For this device class, device options are turned off again while a
                        // device-switch wizard is open as a window owned by the main window. The
                        // loop stops at the first such wizard.
                        if (selectedDevice.DeviceClass == DeviceClassType.Allroad)
                        {
                            foreach (Window wizard in System.Windows.Application.Current.MainWindow.OwnedWindows)
                            {
                                WizardWindow w = wizard as WizardWindow;
                                if ((w != null) && (w.Context is IDeviceSwitchWizardContext))
                                {
                                    MediaOptionsViewModel.IsDeviceOptionsSupported = false;
                                    break;
                                }
                            }
                        }
                    }

                    MediaOptionsViewModel.DeviceFriendlyName = selectedDevice.FriendlyName;

                    // Keyed by the device's Pin, so each device keeps its own auto-sync value,
                    // defaulting to false. The returned setting object is kept in
                    // AutoSyncOnDeviceConnect so AutoSyncSettingCommand can write to it later.
                    AutoSyncOnDeviceConnect = SimpleConfiguration.GetDeviceConfigurationSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, selectedDevice.Pin.ToString(),
                        MediaConfiguration.AutoSyncOnDeviceConnect, false);
                    MediaOptionsViewModel.AutoSyncOnDeviceConnect = AutoSyncOnDeviceConnect.GetValue<bool>();

                    CommandViewModel<IGallaViaDriveInfo> selectedDrive = null;

                    foreach (IGallaViaDriveInfo drive in selectedDevice.Drives)
                    {
                        // Each drive becomes a drop-down entry labelled with its media root folder
                        // path. Its command does nothing, because selection is handled through
                        // SelectedDrive and ConfirmDriveChange.
                        CommandViewModel<IGallaViaDriveInfo> commandViewModel = new CommandViewModel<IGallaViaDriveInfo>(drive.RootFolderPathForMedia.ToString(), new CommandBase(arg => { }), drive);

                        MediaOptionsViewModel.Drives.Add(commandViewModel);

                        // The first drive is the default, and any drive equal to the device's
                        // current drive replaces it. Example: with drives A and B and B current, A
                        // is chosen on the first pass and B on the second. With no current drive,
                        // A stays selected.
                        if (selectedDrive == null || drive.Equals(selectedDevice.CurrentDrive))
                        {
                            selectedDrive = commandViewModel;
                        }

                    }

                    // With no drives, the previous SelectedDrive is left as it was.
                    if (selectedDrive != null)
                    {
                        MediaOptionsViewModel.SelectedDrive = selectedDrive;
                    }

                    // Per-device option, defaulting to KeepFiles. It is pushed to the import
                    // services at once, so they act on the stored choice without waiting for an
                    // apply.
                    MediaOptionsViewModel.DeleteAfterImportOption =
                        SimpleConfiguration.GetDeviceSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, selectedDevice.Pin.ToString(), MediaConfiguration.MediaDeleteOnImport, DeleteAfterImportOptions.KeepFiles);

                    SetServiceDeleteAfterImportOption(MediaOptionsViewModel.DeleteAfterImportOption);
                }
            });
        }

        /// <summary>
        /// Maps the option onto the two import services' delete flags. DeleteFiles sets both to
        /// true and KeepFiles sets both to false. The video service copies the picture service's
        /// value.
        /// </summary>
        private void SetServiceDeleteAfterImportOption(DeleteAfterImportOptions importOption)
        {
            // If set to always prompt, we don't want to actually set the services, because we won't know until after media is detected which way to go.
            // In cases other than always prompt, we clearly know what to do.
            // Note that services need to be compatible with this, if offering other drastic options, such as deleting device originals.
            if (importOption != DeleteAfterImportOptions.AlwaysPrompt)
            {
                PictureImportService.DeleteFilesAfterImporting = (importOption == DeleteAfterImportOptions.DeleteFiles);
                VideoImportService.DeleteFilesAfterImporting = PictureImportService.DeleteFilesAfterImporting;
            }
        }
        
        /// <summary>
        /// Converts the drive's byte counts to percentages of capacity for the view. Example:
        /// 2,000,000,000 reserved on a drive with a capacity of 8,000,000,000 gives 25. The
        /// division is done in double, so a zero capacity gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        private void UpdateReservedSpace(IGallaViaDriveInfo drive)
        {
            MediaOptionsViewModel.ReservedSpace = (((double)drive.ReservedSpace) / drive.Capacity) * 100;
            MediaOptionsViewModel.MinimumReservedSpace = (((double)drive.MinimumReservedSpace) / drive.Capacity) * 100;
        }

        /// <summary>
        /// Called when the user picks a drive in the drop-down. If the device already has a current
        /// drive and the pick differs from it, a Yes/No dialog asks for confirmation. No puts
        /// oldDrive back as the selection and leaves reserved space untouched; otherwise the
        /// reserved-space percentages are recalculated for the new drive. Nothing happens without a
        /// new drive or a selected device.
        /// </summary>
        public void ConfirmDriveChange(CommandViewModel<IGallaViaDriveInfo> newDrive, CommandViewModel<IGallaViaDriveInfo> oldDrive)
        {
            IGallaViaInfo device = Api.SelectedDevice;
            if (newDrive == null || device == null)
            {
                return;
            }

            IGallaViaDriveInfo currentDrive = device.CurrentDrive;
            IGallaViaDriveInfo updatedDrive = newDrive.MetadataAsT;

            // Drive updated.
            if ((currentDrive != null) && (!currentDrive.Equals(updatedDrive)))
            {
                // The dialog view model is disposed when the using block ends, including on the
                // early return after No.
                using (DesktopMessageBoxViewModel confirmMessage = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo))
                {
                    confirmMessage.MessageText = Desktop.Common.Resources.Language.___DriveChangeTitle;
                    string message;
                    // When mobile sync is enabled for the current device, an extra mobile
                    // drive-change message is placed between the duplicate-media explanation and
                    // the yes/no question.
                    if (MobileSyncServer.DeviceConfiguration.IsCurrentDeviceEnabled())
                    {
                        message = string.Format(Desktop.Common.Resources.Language.___DuplicateMediaMessageExplaination + "\r\n" +
                                            Desktop.Common.Resources.Language.___MobileDriveChangeMessage + "\r\n\r\n" +
                                            Desktop.Common.Resources.Language.___DriveChangeYesNoMessage);
                    }
                    else
                    {
                        message = string.Format(Desktop.Common.Resources.Language.___DuplicateMediaMessageExplaination + "\r\n\r\n" +
                                            Desktop.Common.Resources.Language.___DriveChangeYesNoMessage);
                    }
                    confirmMessage.ExplanationText = message;

                    // The result is read right after this call returns.
                    Notifier.RaiseDesktopMessageBox(confirmMessage);

                    // Set to oldDrive if drive refresh not confirmed.
                    if (confirmMessage.Result == MessageBoxResult.No)
                    {
                        InvokeHandler(() => MediaOptionsViewModel.SelectedDrive = oldDrive);
                        return;
                    }
                }
            }

            UpdateReservedSpace(updatedDrive);
        }

        /// <summary>
        /// Entry point of DeleteMediaCommand. It reads SelectedDrive without a null test and relies
        /// on the command's CanDeleteMedia guard. The warning names the drive as internal or
        /// external, and the answer arrives later through the private DeleteMedia overload.
        /// </summary>
        public void DeleteMedia()
        {
            string locationMessage = MediaOptionsViewModel.SelectedDrive.MetadataAsT.Internal ? Desktop.Common.Resources.Language.___Internal.ToLowerInvariant() : Desktop.Common.Resources.Language.___External.ToLowerInvariant();

            DesktopMessageBoxViewModel confirmMessage = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
            confirmMessage.MessageText = Desktop.Common.Resources.Language.___DeleteAllMediaWarningTitle;
            confirmMessage.Title = Desktop.Common.Resources.Language.___DeleteMedia;
            confirmMessage.Image = "/CalneVio.Common;Component/Resources/warning.png";
            confirmMessage.ExplanationText = string.Format(Desktop.Common.Resources.Language.___DeleteAllMediaWarningExplanation, locationMessage);

            Notifier.RaiseDesktopMessageBoxAsync(confirmMessage, DeleteMedia);
        }

        /// <summary>
        /// Callback for the warning dialog. The drive is read when the answer arrives rather than
        /// when the dialog was raised, so media is deleted from the drive selected at that moment.
        /// </summary>
        private void DeleteMedia(MessageBoxResult messageBoxResult)
        {
            // Only an explicit Yes goes on to delete; any other result, such as a dialog closed
            // by other means, cancels.
            if (messageBoxResult != MessageBoxResult.Yes)
            {
                return;
            }

            if (MediaOptionsViewModel.SelectedDrive != null)
            {
                IGallaViaDriveInfo currentDrive = MediaOptionsViewModel.SelectedDrive.MetadataAsT;

                string deletePicturesStatus = Desktop.Common.Resources.Language.___DeletePicturesStatus;
                string deleteVideosStatus = Desktop.Common.Resources.Language.___DeleteVideosStatus;
                string deleteMusicStatus = Desktop.Common.Resources.Language.___DeleteMusicStatus;

                // One task per media type, each holding a single operation that calls that
                // service's DeleteManagedMedia on the same drive. Each task can be cancelled from
                // its own progress entry.
                Task deletePicturesTask = new Task(Desktop.Common.Resources.Language.___DeletePicturesTitle, LogManager.Logger);
                deletePicturesTask.AddOperation(new Operation(() => PictureSyncService.DeleteManagedMedia(currentDrive)));
                Task deleteVideosTask = new Task(Desktop.Common.Resources.Language.___DeleteVideosTitle, LogManager.Logger);
                deleteVideosTask.AddOperation(new Operation(() => VideoSyncService.DeleteManagedMedia(currentDrive)));
                Task deleteMusicTask = new Task(Desktop.Common.Resources.Language.___DeleteMusicTitle, LogManager.Logger);
                deleteMusicTask.AddOperation(new Operation(() => MusicService.DeleteManagedMedia(currentDrive)));

                int totalTasks = 3;

                List<TaskViewModel> tasks = new List<TaskViewModel>
	                {
	                    new TaskViewModel(deletePicturesTask, new MediaDeleteProgressViewModel(2, totalTasks, deletePicturesStatus, new CommandBase(c => deletePicturesTask.Cancel()))),
	                    new TaskViewModel(deleteVideosTask, new MediaDeleteProgressViewModel(3, totalTasks, deleteVideosStatus, new CommandBase(c => deleteVideosTask.Cancel()))),
	                    new TaskViewModel(deleteMusicTask, new MediaDeleteProgressViewModel(1, totalTasks, deleteMusicStatus, new CommandBase(c => deleteMusicTask.Cancel())))
	                };

                // All three tasks go into one progress view model and are shown in a single dialog
                // titled for deleting all media.
                TaskProgressViewModel progressModel = new TaskProgressViewModel(tasks, Desktop.Common.Resources.Language.___DeletingAllMedia, false);

                TaskProgressView dialog = new TaskProgressView(progressModel);
                dialog.ShowModalWindow();
            }
        }

        #endregion Device Options

        #region Event Handlers

        /// <summary>
        /// Configuration events from the event aggregator. Commit writes view model values to the
        /// services and configuration, Revert reloads everything from them, and any other action is
        /// ignored.
        /// </summary>
        private void HandleConfigurationChanged(ConfigurationActionEventArgs args)
        {
            switch (args.Action)
            {
                case ConfigurationAction.Commit:
                    ApplyChanges();
                    break;

                case ConfigurationAction.Revert:
                    RefreshOptions();
                    break;
            }
        }

        /// <summary>
        /// Each setting is compared with its current service or configuration value and written
        /// only when it differs. The changed flags gathered along the way go to
        /// Api.RefreshControllers at the end. Called from the configuration commit, from the apply,
        /// toggle and bitrate commands on the calling thread, and from the folder commands on a
        /// thread-pool task.
        /// </summary>
        private void ApplyChanges()
        {
            // The album-art choice is committed per computer on every apply, whether or not it
            // changed.
            SimpleConfiguration.CommitSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.PerComputer,
                MediaConfiguration.LaunchiTunesForAlbumArt, MediaOptionsViewModel.LaunchiTunesForAlbumArt);

            // A null folder in the view model counts as no change, so the service keeps its path.
            bool pictureImportFolderChanged = false;
            if (MediaOptionsViewModel.PictureImportFolder != null && !MediaOptionsViewModel.PictureImportFolder.Equals(PictureImportService.ImportPath))
            {
                PictureImportService.ImportPath = MediaOptionsViewModel.PictureImportFolder;
                pictureImportFolderChanged = true;
            }

            bool pictureOptimizationOptionChanged = false;
            if (MediaOptionsViewModel.IsPictureCompressionOn != PictureSyncService.IsOptimizationOn)
            {
                PictureSyncService.IsOptimizationOn = MediaOptionsViewModel.IsPictureCompressionOn;
                pictureOptimizationOptionChanged = true;
            }

            bool videoOptimizationSettingChanged = false;
            if (MediaOptionsViewModel.VideoBitrate != VideoSyncService.VideoBitrate)
            {
                VideoSyncService.VideoBitrate = MediaOptionsViewModel.VideoBitrate;
                videoOptimizationSettingChanged = true;
            }

            // A null transcoding value in the view model leaves the service as it is. The bitrate
            // and the on/off switch feed the same changed flag.
            if (MediaOptionsViewModel.IsVideoTranscodingOn.HasValue && MediaOptionsViewModel.IsVideoTranscodingOn != VideoSyncService.IsOptimizationOn)
            {
                VideoSyncService.IsOptimizationOn = MediaOptionsViewModel.IsVideoTranscodingOn.Value;
                videoOptimizationSettingChanged = true;
            }

            bool videoImportPathChanged = false;
            if (MediaOptionsViewModel.VideoImportFolder != null && !MediaOptionsViewModel.VideoImportFolder.Equals(VideoImportService.ImportPath))
            {
                VideoImportService.ImportPath = MediaOptionsViewModel.VideoImportFolder;
                videoImportPathChanged = true;
            }

            // Only turning mobile sync on is reported to the other controllers as a change.
            // Turning it off calls TurnOffMobileSync and leaves the flag false.
            bool remoteMediaSyncOptionChanged = false;
            if (MobileSyncServer.DeviceConfiguration.IsCurrentDeviceEnabled() != WifiMediaOptionsViewModel.RemoteMusicEnabled)
            {
                if (WifiMediaOptionsViewModel.RemoteMusicEnabled)
                {
                    remoteMediaSyncOptionChanged = true;
                    MobileMediaSyncCommands.TurnOnMobileSync(Api.SelectedDevice);
                }
                else
                {
                    MobileMediaSyncCommands.TurnOffMobileSync();
                }
            }
            
            // Everything above is applied with or without a device. The friendly-name handling,
            // filters, delete option, reserved space, controller refresh and device save below
            // need a selected device and are skipped without one.
            IGallaViaInfo selectedDevice = Api.SelectedDevice;
            if (selectedDevice == null)
            {
                // We shouldn't be here if they can't change these settings.
                return;
            }

            // Check to see if device name changed, and default path is selected.
            if (!string.IsNullOrEmpty(MediaOptionsViewModel.DeviceFriendlyName) && !MediaOptionsViewModel.DeviceFriendlyName.Equals(selectedDevice.FriendlyName))
            {
                // We don't want to overwrite if we have shown the user a message stating that it switched to defautl path.
                // But we do want to call the change, because it DOES when set to default and no imported items exist.
                // It just doesn't show a message.
                if (!videoImportPathChanged)
                {
                    // A path the user changed explicitly above is kept. Otherwise the service
                    // receives the new friendly name through
                    // ChangeImportPathIfDefaultAndHasNoImportedItems, and its return value becomes
                    // the changed flag.
                    videoImportPathChanged = VideoImportService.ChangeImportPathIfDefaultAndHasNoImportedItems(MediaOptionsViewModel.DeviceFriendlyName);
                }

                if (!pictureImportFolderChanged)
                {
                    pictureImportFolderChanged = PictureImportService.ChangeImportPathIfDefaultAndHasNoImportedItems(MediaOptionsViewModel.DeviceFriendlyName);
                }

                // The view model name is reset to the device's FriendlyName, so the comparison
                // above does not fire again on the next apply unless the name is edited again.
                MediaOptionsViewModel.DeviceFriendlyName = selectedDevice.FriendlyName;
            }

            // The two camera-only filters are compared separately, so each changed flag reflects
            // only its own service.
            bool pictureImportFilterChanged = false;
            if (MediaOptionsViewModel.IsCameraPicturesOnlyVisible != PictureImportService.IsOnlyCameraItemsVisible)
            {
                PictureImportService.IsOnlyCameraItemsVisible = MediaOptionsViewModel.IsCameraPicturesOnlyVisible;
                pictureImportFilterChanged = true;
            }

            bool videoImportFilterChanged = false;
            if (MediaOptionsViewModel.IsCameraVideosOnlyVisible != VideoImportService.IsOnlyCameraItemsVisible)
            {
                VideoImportService.IsOnlyCameraItemsVisible = MediaOptionsViewModel.IsCameraVideosOnlyVisible;
                videoImportFilterChanged = true;
            }

            // Persist delete if needed.
            DeleteAfterImportOptions deleteOnImportSetting =
                SimpleConfiguration.GetDeviceSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, selectedDevice.Pin.ToString(), MediaConfiguration.MediaDeleteOnImport, DeleteAfterImportOptions.KeepFiles);
            // The stored value is read back and compared, so the configuration write and the
            // service update happen only when the user's choice differs from what is saved.
            if (!MediaOptionsViewModel.DeleteAfterImportOption.Equals(deleteOnImportSetting))
            {
                SimpleConfiguration.CommitDeviceSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, selectedDevice.Pin.ToString(), MediaConfiguration.MediaDeleteOnImport, MediaOptionsViewModel.DeleteAfterImportOption);
                SetServiceDeleteAfterImportOption(MediaOptionsViewModel.DeleteAfterImportOption);
            }

            if (MediaOptionsViewModel.SelectedDrive != null)
            {
                IGallaViaDriveInfo updatedDrive = MediaOptionsViewModel.SelectedDrive.MetadataAsT;

                // Reverses UpdateReservedSpace: the percentage is turned back into bytes and
                // truncated by the long cast. Example: 25 percent of 8,000,000,000 gives
                // 2,000,000,000. The drive object from the drop-down is changed in place before
                // being passed on.
                double percentReservedSpace = (MediaOptionsViewModel.ReservedSpace * updatedDrive.Capacity) / 100;
                updatedDrive.ReservedSpace = (long) percentReservedSpace;

                // Carries the chosen drive, the device's current drive, the music source and all
                // changed flags. No refresh is requested at all when no drive is selected.
                RefreshControllerArgs args = new RefreshControllerArgs(updatedDrive,
                    selectedDevice.CurrentDrive, MediaOptionsViewModel.SelectedMusicSource,
                    pictureOptimizationOptionChanged, pictureImportFolderChanged,
                    videoOptimizationSettingChanged, videoImportPathChanged, remoteMediaSyncOptionChanged, pictureImportFilterChanged, videoImportFilterChanged);

                Api.RefreshControllers(args);
            }

            // Runs last, after the drive's reserved space has been updated.
            selectedDevice.SaveSettingsIfChanged();
        }

        /// <summary>
        /// Assigns every command on the view model. The two folder commands open a folder browser
        /// and validate the choice with the import service; on success they store it and apply
        /// changes on a thread-pool task. The toggle and bitrate commands store their argument and
        /// apply at once.
        /// </summary>
        private void CreateCommands()
        {
            MediaOptionsViewModel.SelectPictureImportFolderCommand = new CommandBase(arg =>
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = Desktop.Common.Resources.Language.___ChangePictureImportPathDescription;

                if (MediaOptionsViewModel.PictureImportFolder != null)
                {
                    dialog.SelectedPath = MediaOptionsViewModel.PictureImportFolder.OriginalPath;
                }

                DialogResult result = dialog.ShowDialog();
                // A cancelled dialog or a missing current device ends the command without changes.
                if (result == DialogResult.OK && Api.DeviceManager.CurrentDevice != null)
                {
                    FolderPath folderSelected = new FolderPath(dialog.SelectedPath);
                    AddFolderFailureReason folderErrorReason = PictureImportService.IsValidImportFolder(folderSelected);
                    if (folderErrorReason == AddFolderFailureReason.AccessDenied && !folderSelected.OriginalPath.Equals(dialog.SelectedPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        folderSelected = new FolderPath(dialog.SelectedPath);
                        folderErrorReason = PictureImportService.IsValidImportFolder(folderSelected);
                    }

                    // On failure ValidateImportPath returns false at once and shows the error
                    // later. Choosing OK there runs this command again through
                    // HandlePictureImportFolderError, so the user is asked for another folder.
                    if (ValidateImportPath(folderErrorReason, folderSelected, HandlePictureImportFolderError))
                    {
                        MediaOptionsViewModel.PictureImportFolder = folderSelected;
                        // ApplyChanges runs off the calling thread here, after the view model
                        // already holds the new folder that it compares against the service.
                        Task changePicturesImportFolderTask = new Task("ChangePicturesImportFolderTask");
                        changePicturesImportFolderTask.AddOperation(new Operation(ApplyChanges));
                        changePicturesImportFolderTask.RunOnThreadPool();
                    }
                }
            });

            MediaOptionsViewModel.SelectVideoImportFolderCommand = new CommandBase(arg =>
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = Desktop.Common.Resources.Language.___ChangeVideoImportPathDescription;

                if (MediaOptionsViewModel.VideoImportFolder != null)
                {
                    dialog.SelectedPath = MediaOptionsViewModel.VideoImportFolder.OriginalPath;
                }

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK && Api.DeviceManager.CurrentDevice != null)
                {
                    FolderPath folderSelected = new FolderPath(dialog.SelectedPath);
                    AddFolderFailureReason folderErrorReason = VideoImportService.IsValidImportFolder(folderSelected);
                    if (folderErrorReason == AddFolderFailureReason.AccessDenied && !folderSelected.OriginalPath.Equals(dialog.SelectedPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        folderSelected = new FolderPath(dialog.SelectedPath);
                        folderErrorReason = VideoImportService.IsValidImportFolder(folderSelected);
                    }

                    if (ValidateImportPath(folderErrorReason, folderSelected, HandleVideoImportFolderError))
                    {
                        MediaOptionsViewModel.VideoImportFolder = folderSelected;
                        Task changeVideosImportFolderTask = new Task("ChangeVideosImportFolderTask");
                        changeVideosImportFolderTask.AddOperation(new Operation(ApplyChanges));
                        changeVideosImportFolderTask.RunOnThreadPool();
                    }
                }
            });

            // Enabled only while CanDeleteMedia is true.
            MediaOptionsViewModel.DeleteMediaCommand = new CommandBase(arg => DeleteMedia(),
                arg => { return CanDeleteMedia; });

            // The argument is cast directly, so a null or non-bool argument throws before anything
            // is stored. The int cast in SetVideoBitrateCommand behaves the same way.
            MediaOptionsViewModel.SetOptimizePicturesCommand = new CommandBase(arg =>
            {
                MediaOptionsViewModel.IsPictureCompressionOn = (bool)arg;
                ApplyChanges();
            });

            MediaOptionsViewModel.SetVideoTranscodingOnOffCommand = new CommandBase(arg =>
            {
                MediaOptionsViewModel.IsVideoTranscodingOn = (bool)arg;
                ApplyChanges();
            });

            MediaOptionsViewModel.SetVideoBitrateCommand = new CommandBase(arg =>
            {
                MediaOptionsViewModel.VideoBitrate = (int)arg;
                ApplyChanges();
            });

            MediaOptionsViewModel.ApplyCommand = new CommandBase(arg => ApplyChanges());

            // Writes straight to the device's setting object instead of going through
            // ApplyChanges. The command is disabled until a device has been loaded.
            MediaOptionsViewModel.AutoSyncSettingCommand = new CommandBase(arg =>
            {
                AutoSyncOnDeviceConnect.SetValue(MediaOptionsViewModel.AutoSyncOnDeviceConnect);

            }, arg => { return AutoSyncOnDeviceConnect != null; });

            // Both view commands pass the current folder, a label and an unavailable-folder
            // message to ViewInExplorerHelper.
            MediaOptionsViewModel.ViewPictureImportFolderCommand = new CommandBase(arg =>
            {
                ViewInExplorerHelper.ViewFolderPathInExplorer(MediaOptionsViewModel.PictureImportFolder,
                    Desktop.Common.Resources.Language.___ImportPicturePathLabel,
                    Desktop.Common.Resources.Language.___ImportFolderUnavailableOptions);
            });
            MediaOptionsViewModel.ViewVideoImportFolderCommand = new CommandBase(arg =>
            {
                ViewInExplorerHelper.ViewFolderPathInExplorer(MediaOptionsViewModel.VideoImportFolder,
                    Desktop.Common.Resources.Language.___ImportVideoPathLabel,
                    Desktop.Common.Resources.Language.___ImportFolderUnavailableOptions);
            });
        }

        /// <summary>
        /// Returns true at once when there is no failure. For removable media, the answer to a
        /// blocking Yes/No warning decides. Every other reason raises an OK/Cancel error dialog
        /// asynchronously and returns false without waiting, and the handler receives the user's
        /// answer later.
        /// </summary>
        private bool ValidateImportPath(AddFolderFailureReason folderErrorReason, IFolderPath importPath, MessageBoxResultHandler handler)
        {
            if (folderErrorReason == AddFolderFailureReason.None)
            {
                return true;
            }

            string msg;
            const string generalInvalidFolderFormat = "{0}\n\n{1}";
            string generalInvalidFolderMessage = Desktop.Common.Resources.Language.___InvalidPictureFolder;

            switch (folderErrorReason)
            {
                case AddFolderFailureReason.AlreadyExists:
                    msg = string.Format(Desktop.Common.Resources.Language.___FolderErrorAlreadyExists, importPath);
                    break;
                case AddFolderFailureReason.GallaViaDrive:
                    msg = string.Format(Desktop.Common.Resources.Language.___FolderErrorGallaVia, importPath);
                    break;
                case AddFolderFailureReason.InvalidUNCPath:
                    msg = string.Format(Desktop.Common.Resources.Language.___FolderErrorUNC, importPath);
                    break;
                case AddFolderFailureReason.Root:
                    msg = string.Format(Desktop.Common.Resources.Language.___FolderErrorRoot, importPath);
                    break;
                case AddFolderFailureReason.AccessDenied:
                    msg = string.Format(Desktop.Common.Resources.Language.___FolderErrorAccessDenied, importPath);
                    break;
                case AddFolderFailureReason.NotADirectory:
                    msg = string.Format(Desktop.Common.Resources.Language.___CDRomDriveImportError, importPath);
                    break;
                case AddFolderFailureReason.RemovableMedia:
                    return WarnUserIfAddingRemovableMedia(importPath);
                default:
                    // Reasons without their own case show the general message, a blank line, then
                    // the enum value's name.
                    msg = string.Format(generalInvalidFolderFormat, generalInvalidFolderMessage, folderErrorReason);
                    break;
            }

            DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel);
            {
                dialog.MessageText = Desktop.Common.Resources.Language.___ImportVideoPathLabel;
                dialog.ExplanationText = msg;
                dialog.Image = "/CalneVio.Common;Component/Resources/error.png";
                dialog.SetDialogStyle(DialogStyle.Custom);

                // The dialog is disposed inside the callback, after the answer arrives and before
                // the handler runs, so it stays alive while shown.
                InvokeHandler(() => Notifier.RaiseDesktopMessageBoxAsync(dialog, result => { dialog.Dispose(); handler(result); }));
            }

            return false;
        }

        /// <summary>
        /// OK reopens the folder browser through the video folder command; Cancel ends the retry
        /// loop. The picture handler below does the same for pictures.
        /// </summary>
        private void HandleVideoImportFolderError(MessageBoxResult result)
        {
            if (result == MessageBoxResult.OK)
            {
                InvokeHandler(() => MediaOptionsViewModel.SelectVideoImportFolderCommand.Execute(null));
            }
        }

        private void HandlePictureImportFolderError(MessageBoxResult result)
        {
            if (result == MessageBoxResult.OK)
            {
                InvokeHandler(() => MediaOptionsViewModel.SelectPictureImportFolderCommand.Execute(null));
            }
        }

        /// <summary>
        /// Waits for the user's answer; only Yes accepts the removable-media folder.
        /// </summary>
        private bool WarnUserIfAddingRemovableMedia(IFolderPath importPath)
        {
            string message = string.Format(Desktop.Common.Resources.Language.___RemovableMediaSelected, importPath);

            DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
            dialog.MessageText = Desktop.Common.Resources.Language.___ImportVideoPathLabel;
            dialog.ExplanationText = message;
            dialog.Image = "/CalneVio.Common;Component/Resources/warning.png";
            dialog.SetDialogStyle(DialogStyle.Custom);

            MessageBoxResult result = Notifier.RaiseDesktopMessageBox(dialog);

            return (result == MessageBoxResult.Yes);
        }

        #endregion Event Handlers

        #region Device event handling

        /// <summary>
        /// A failed connection shows the failure reason as status on both view models and marks the
        /// USB drive as not mounted.
        /// </summary>
        private void OnDeviceConnectionFailed(object sender, FailureEventArgs<UsbFailureInfo> e)
        {
            InvokeHandler(() =>
                {
                    UpdateViewModelStatus(UsbFailureMessages.GetReason(e));
                    UpdateIsUsbDriveMounted(false);
                });
        }

        /// <summary>
        /// Both view models carry the same status text. Connecting clears it with an empty string.
        /// </summary>
        private void UpdateViewModelStatus(string usbFailureMessage)
        {
            WifiMediaOptionsViewModel.StatusMessage = usbFailureMessage;
            MediaOptionsViewModel.StatusMessage = usbFailureMessage;
        }

        /// <summary>
        /// Kept the same on both view models. It is set false at every reset and failure, and true
        /// only when the selected device has a current drive.
        /// </summary>
        private void UpdateIsUsbDriveMounted(bool isUsbDriveMounted)
        {
            WifiMediaOptionsViewModel.IsUsbDriveMounted = isUsbDriveMounted;
            MediaOptionsViewModel.IsUsbDriveMounted = isUsbDriveMounted;
        }

        /// <summary>
        /// Sets the not-connected status, then reloads, which resets the device options through
        /// LoadDeviceOptions.
        /// </summary>
        private void OnDeviceDisconnected(object sender, System.EventArgs e)
        {
            InvokeHandler(() =>
            {
                UpdateViewModelStatus(Desktop.Common.Resources.Language.___DeviceNotConnectedOptionsStatusMessage);
                UpdateIsUsbDriveMounted(false);
                RefreshOptions();
            });
        }

        /// <summary>
        /// Clears the status and takes the camera filter support flags from the connected device,
        /// then reloads all options.
        /// </summary>
        private void OnDeviceConnected(object sender, DeviceStatusEventArgs e)
        {
            InvokeHandler(() =>
            {
                UpdateViewModelStatus(string.Empty);
                MediaOptionsViewModel.IsCameraPicturesFilterSupported = e.Device.AreCameraPicturesDiscoverable;
                MediaOptionsViewModel.IsCameraVideosFilterSupported = e.Device.AreCameraVideosDiscoverable;
                RefreshOptions();
            });
        }

        /// <summary>
        /// Handle server taking action in another controller.
        /// </summary>
        private void HandleRemoteSyncToggleForDevice(VoidType obj)
        {
            // The event carries no data, so the enabled state is read again from the mobile sync
            // server.
            InvokeHandler(() => WifiMediaOptionsViewModel.RemoteMusicEnabled = MobileSyncServer.DeviceConfiguration.IsCurrentDeviceEnabled());
        }

        #endregion Device event handling

        #region Music event handling

        /// <summary>
        /// Called when the states of the remote wifi sync server change to "Waiting".
        /// </summary>
        private void OnWaitingStateEnabled(object sender, EventArgs e)
        {
            // The waiting state means the music source is not loaded; the normal-state handler
            // below sets the flag back.
            InvokeHandler(() =>
            {
                WifiMediaOptionsViewModel.IsMusicSourceLoaded = false;
            });
        }

        /// <summary>
        /// Called when the states of the remote wifi sync server change to "Normal".
        /// </summary>
        private void OnNormalStateEnabled(object sender, EventArgs e)
        {
            InvokeHandler(() =>
            {
                WifiMediaOptionsViewModel.IsMusicSourceLoaded = true;
            });
        }

        #endregion 

        #region Event subscribing

        /// <summary>
        /// Every subscription here has a matching removal in UnsubscribeFromEvents. The two lists
        /// must stay in step so Dispose detaches this controller from the device API, each service,
        /// the event aggregator and the helper.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Note that since this object has no idea when the ISyncServices are disposed, we have to make sure not to mute any calls in throwable methods here.

            // Device events.
            Api.DeviceConnected += OnDeviceConnected;
            Api.DeviceDisconnected += OnDeviceDisconnected;
            Api.DeviceConnectionFailed += OnDeviceConnectionFailed;

            // Service events.
            MusicService.RefreshComplete += RefreshMusicSources;
            PictureImportService.RefreshComplete += RefreshPictureImportPath;
            VideoImportService.RefreshComplete += RefreshVideoImportPath;
            VideoSyncService.RefreshComplete += RefreshVideoTranscodeSettings;
            PictureSyncService.RefreshComplete += RefreshPictureCompressionSetting;

            // Event aggregator events.
            IEventAggregator eventAggregator = MediaSyncApplication.Resolver.Resolve<IEventAggregator>();

            // Commit and revert actions reach HandleConfigurationChanged through this event.
            ConfigurationEvent configEvent = eventAggregator.GetEvent<ConfigurationEvent>();
            configEvent.Subscribe(HandleConfigurationChanged);

            CompositePresentationEvent<VoidType> eventMobileSyncServerPolicyChange = eventAggregator.GetEvent<RemoteSyncToggledForCurrentDevice>();
            eventMobileSyncServerPolicyChange.Subscribe(HandleRemoteSyncToggleForDevice);


            // Task events. 
            _taskWaitingStateHelper.EnableNormalState += OnNormalStateEnabled;
            _taskWaitingStateHelper.EnableWaitingState += OnWaitingStateEnabled;
        }

        /// <summary>
        /// Mirrors SubscribeToEvents one removal for each subscription, and resolves the event
        /// aggregator again to reach the same events.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            Api.DeviceConnected -= OnDeviceConnected;
            Api.DeviceDisconnected -= OnDeviceDisconnected;
            Api.DeviceConnectionFailed -= OnDeviceConnectionFailed;

            // Service events.
            MusicService.RefreshComplete -= RefreshMusicSources;
            PictureImportService.RefreshComplete -= RefreshPictureImportPath;
            VideoImportService.RefreshComplete -= RefreshVideoImportPath;
            VideoSyncService.RefreshComplete -= RefreshVideoTranscodeSettings;
            PictureSyncService.RefreshComplete -= RefreshPictureCompressionSetting;

            // Event aggregator events.
            IEventAggregator eventAggregator = MediaSyncApplication.Resolver.Resolve<IEventAggregator>();

            ConfigurationEvent configEvent = eventAggregator.GetEvent<ConfigurationEvent>();
            configEvent.Unsubscribe(HandleConfigurationChanged);

            CompositePresentationEvent<VoidType> eventMobileSyncServerPolicyChange = eventAggregator.GetEvent<RemoteSyncToggledForCurrentDevice>();
            eventMobileSyncServerPolicyChange.Unsubscribe(HandleRemoteSyncToggleForDevice);


            // Task events. 
            _taskWaitingStateHelper.EnableNormalState -= OnNormalStateEnabled;
            _taskWaitingStateHelper.EnableWaitingState -= OnWaitingStateEnabled;
        }

        #endregion Event subscribing

        #region IDisposable Implementation

        /// <summary>
        /// Unsubscribes from events when disposing.
        /// </summary>
        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing)
        {
            // Events are detached only on explicit disposal; the base class is disposed in both
            // cases.
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion
    }
}
