/*
 * Runs the updater's flow as a state machine over UpdateState. Setting the property moves the work
 * to the dispatcher thread, stores the state and calls EnterState. EnterState fills the bound text
 * for that state, ShowView opens, reuses or closes a window, and then the model step for that
 * state runs. The model events subscribed in the constructor set the next state, and the three
 * commands act on the state that is current when a button is pressed. DisplayCheckingProgress
 * decides whether the checking states open any window at all.
 */
using System;
using System.Threading;
using System.Windows;
using CalneVio.AutoUpdate.Model;
using CalneVio.AutoUpdate.Resources;
using CalneVio.AutoUpdate.View;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;

namespace CalneVio.AutoUpdate.ViewModel
{
    /// <summary>
    /// Drives the update flow that App starts: setting UpdateState runs that state's step on the model and shows
    /// the state's window; the model's events move the state on. Checks without progress (automatic ones) show a
    /// window only once there is an update. Written from App's calls and the views' bindings.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The model's events are wired once in the constructor and steer every later state change.
        /// </summary>
        private readonly AutoUpdateModel _model;
        /// <summary>
        /// Backing field, written only inside the UpdateState setter on the dispatcher thread.
        /// </summary>
        private UpdateStateEnum _updateState;
        /// <summary>
        /// The last update reported by UpdateAvailable. EnterState reads its Version on every state
        /// change, and Description and Billboard read through it.
        /// </summary>
        private UpdateInfo _updateInfo;
        /// <summary>
        /// The window shown now. ShowView replaces it and closes the old one, and it is null while
        /// no window is open.
        /// </summary>
        private Window _window;
        /// <summary>
        /// Set when the user confirms a cancel during a download, and cleared on entering
        /// DOWNLOADING_UPDATE. The DownloadComplete handler reads it to end the flow instead of
        /// reporting a download error.
        /// </summary>
        private bool _cancelling;

        public MainViewModel(AutoUpdateModel autoUpdateModel)
        {
            _model = autoUpdateModel;
            _model.UpdateAvailable += info =>
            {
                _updateInfo = info;
                // A skipped update comes back only when the user asked for the check.
                UpdateState = info.Skipped && !DisplayCheckingProgress ? UpdateStateEnum.INITIAL_STATE : UpdateStateEnum.UPDATE_AVAILABLE;
            };
            _model.UpdateNotAvailable += (s, e) => UpdateState = UpdateStateEnum.NO_UPDATES_AVAILABLE;
            _model.ErrorGettingUpdate += (s, e) => UpdateState = UpdateStateEnum.ERROR_GETTING_UPDATE;
            _model.ErrorDownloadingUpdate += (s, e) => UpdateState = UpdateStateEnum.ERROR_DOWNLOADING_UPDATE;
            _model.ErrorDiskFull += (s, e) => UpdateState = UpdateStateEnum.ERROR_DISK_FULL;
            _model.ErrorInstallerRunning += (s, e) => UpdateState = UpdateStateEnum.ERROR_INSTALLER_RUNNING;
            _model.ErrorAnotherVersionInstalled += (s, e) => UpdateState = UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED;
            _model.GetUpdateFiles += (s, e) => UpdateState = UpdateStateEnum.DOWNLOADING_UPDATE;
            _model.StartInstall += (s, e) => UpdateState = UpdateStateEnum.INSTALLING_UPDATE;
            _model.DownloadComplete += args =>
            {
                // An error event has already moved the state on; a cancel ends the flow.
                if (!args.ErrorOccured)
                    UpdateState = UpdateStateEnum.RESTART_PROMPT;
                else if (UpdateState == UpdateStateEnum.DOWNLOADING_UPDATE)
                    UpdateState = _cancelling ? UpdateStateEnum.INITIAL_STATE : UpdateStateEnum.ERROR_DOWNLOADING_UPDATE;
            };
            // Windows Installer shows its own messages for a failed install, so a failure ends the flow.
            _model.InstallComplete += args => UpdateState = args.ErrorOccured ? UpdateStateEnum.INITIAL_STATE : UpdateStateEnum.INSTALLATION_COMPLETE;
            // Minutes are counted by integer division. For example, 150 s gives 2 and Minutes, 90
            // s gives 1 and Minute, and 45 s gives 45 and Seconds; anything from 60 to 119 s shows
            // as 1 minute.
            _model.DownloadProgressChanged += progress =>
            {
                long seconds = progress.SecondsRemaining;
                Progress = progress.Percentage;
                Message = string.Format(Language.DownloadProgress, progress.Percentage) + " " + string.Format(Language.DownloadTimeLeft,
                    seconds >= 60 ? seconds / 60 : seconds, seconds >= 120 ? Language.Minutes : seconds >= 60 ? Language.Minute : Language.Seconds);
                // Only these two properties are raised, because progress does not pass through
                // EnterState and its full refresh.
                OnPropertyChanged("Progress");
                OnPropertyChanged("Message");
            };
            // Install progress updates only the bar. Message keeps whatever EnterState last set.
            _model.InstallProgressChanged += progress =>
            {
                Progress = progress.Progress;
                OnPropertyChanged("Progress");
            };

            // Each command's handler switches on the state at the moment it runs, so one button
            // means different things in different states.
            ActionCommand = new CommandBase(p => OnAction());
            CancelCommand = new CommandBase(p => OnCancel());
            CloseCommand = new CommandBase(p => OnClose());
        }

        /// <summary>
        /// True when the user asked for the check. It is read by the UpdateAvailable handler and by
        /// ShowView to keep automatic checks quiet.
        /// </summary>
        public bool DisplayCheckingProgress { get; set; }

        public UpdateStateEnum UpdateState
        {
            get { return _updateState; }
            set
            {
                // App and the model set the state from timer, watcher and download threads.
                if (Dispatcher != null && !Dispatcher.CheckAccess())
                {
                    // Re-enters this setter on the dispatcher thread and returns at once. A reader
                    // on the calling thread can still see the old state until the posted call
                    // runs. With no dispatcher, the state is set directly.
                    Dispatcher.BeginInvoke(new Action(() => UpdateState = value));
                    return;
                }
                _updateState = value;
                OnPropertyChanged("UpdateState");
                // Runs after the change is raised, so bindings and the step both see the new
                // state.
                EnterState(value);
            }
        }

        public string Header { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Read straight from _updateInfo with no own notification. EnterState's
        /// OnPropertyChanged(null) refreshes them.
        /// </summary>
        public string Description { get { return _updateInfo.Description; } }
        public string Billboard { get { return _updateInfo.Billboard; } }
        public string VersionText { get; private set; }
        public string DateText { get; private set; }
        public string ReleaseNotesText { get; private set; }
        public Uri ReleaseNotesLocation { get; private set; }
        public string InstallFailReason { get; private set; }
        public string LatestVersionAvailableLine { get; private set; }
        public string AnotherVersionInstallingLine1 { get; private set; }
        public int Progress { get; private set; }
        public bool ShowProgress { get; private set; }
        public int SelectedTab { get; private set; }
        public string ActionText { get; private set; }
        public string CancelText { get; private set; }
        public string CloseText { get; private set; }
        public CommandBase ActionCommand { get; private set; }
        public CommandBase CancelCommand { get; private set; }
        public CommandBase CloseCommand { get; private set; }

        private void EnterState(UpdateStateEnum state)
        {
            // Cleared on each state so text from the last state does not show. VersionText,
            // SelectedTab, Progress, ReleaseNotesText and the two single-line texts are not
            // cleared here and keep their values unless a case sets them.
            Header = Message = InstallFailReason = ActionText = CancelText = null;
            ShowProgress = false;
            CloseText = Language.Close;
            // The current date in the culture's long date format, such as a day, month and year
            // written out.
            DateText = DateTime.Now.ToString("D");
            string version = _updateInfo.Version;
            // The model call for the state. It is held back until the window is shown.
            Action step = null;
            switch (state)
            {
                case UpdateStateEnum.CHECKING_FOR_UPDATES:
                    Header = Language.CheckingForUpdatesHeader;
                    step = _model.CheckForUpdates;
                    break;
                // The startup and pending-install states set no text and have no view, so entering
                // one closes any open window.
                case UpdateStateEnum.DOWNLOADING_ON_STARTUP:
                    step = _model.DownloadUpdateSilently;
                    break;
                case UpdateStateEnum.INSTALLING_ON_STARTUP:
                    step = () => _model.ContinuePendingInstall(UpdateDownloadType.INSTALLING_UPDATE);
                    break;
                case UpdateStateEnum.UPDATE_IN_PROGRESS:
                    // An install put off with "close later": back to the prompt once its files are found.
                    step = () => _model.ContinuePendingInstall(UpdateDownloadType.DOWNLOADING_UPDATE);
                    break;
                case UpdateStateEnum.NO_UPDATES_AVAILABLE:
                    Header = Language.NoUpdatesAvailableHeader;
                    LatestVersionAvailableLine = Language.LatestVersionAvailable;
                    break;
                case UpdateStateEnum.ERROR_GETTING_UPDATE:
                    Header = Language.ConnectionErrorHeader;
                    InstallFailReason = Language.ConnectionError;
                    CancelText = Language.Cancel;
                    break;
                case UpdateStateEnum.ERROR_DOWNLOADING_UPDATE:
                    Header = Language.DownloadErrorHeader;
                    InstallFailReason = Language.ConnectionError;
                    CancelText = Language.Cancel;
                    break;
                case UpdateStateEnum.ERROR_DISK_FULL:
                    Header = Language.DownloadErrorHeader;
                    InstallFailReason = Language.DiskFullError;
                    CancelText = Language.Cancel;
                    break;
                case UpdateStateEnum.ERROR_INSTALLER_RUNNING:
                    Header = Language.InstallerErrorHeader;
                    InstallFailReason = Language.InstallerRunningError;
                    CancelText = Language.Cancel;
                    break;
                case UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED:
                    Header = Language.InstallerErrorHeader;
                    AnotherVersionInstallingLine1 = Language.InstallerAnotherVersionInstalledError;
                    CancelText = Language.Cancel;
                    break;
                // With an empty or null Bundle, only the version goes into the text; otherwise
                // both the version and the bundle are shown.
                case UpdateStateEnum.UPDATE_AVAILABLE:
                    Header = _updateInfo.Name;
                    VersionText = string.IsNullOrEmpty(_updateInfo.Bundle)
                        ? string.Format(Language.VersionText_UpdateAvailable, version)
                        : string.Format(Language.VersionText_UpdateAvailableWithBundleVersion, version, _updateInfo.Bundle);
                    Message = Language.UpdateLicenseDisclaimer;
                    ActionText = Language.GetUpdate;
                    CancelText = Language.SkipUpdate;
                    CloseText = Language.UpdateLater;
                    // Tab 0 of the main window is the offer; tab 1, set for downloading and
                    // installing, is the progress page.
                    SelectedTab = 0;
                    break;
                case UpdateStateEnum.DOWNLOADING_UPDATE:
                    // Cleared here so a cancel from an earlier download cannot turn this
                    // download's error into a silent end.
                    _cancelling = false;
                    Header = _updateInfo.Name;
                    VersionText = string.Format(Language.VersionText_DownloadingUpdate, version);
                    ShowProgress = true;
                    Progress = 0;
                    CancelText = Language.Cancel;
                    // No close label while files download; stopping goes through the cancel button
                    // and OnCancel.
                    CloseText = null;
                    SelectedTab = 1;
                    step = _model.DownloadUpdate;
                    break;
                case UpdateStateEnum.RESTART_PROMPT:
                    Header = _updateInfo.Name;
                    VersionText = string.Format(Language.VersionText_RestartPrompt, version);
                    Message = Language.DesktopUpdateLegalNote;
                    ActionText = Language.CloseNow;
                    CloseText = Language.CloseLater;
                    break;
                case UpdateStateEnum.INSTALLING_UPDATE:
                    Header = Language.InstallingUpdate;
                    VersionText = string.Format(Language.VersionText_InstallingUpdate, version);
                    ShowProgress = true;
                    Progress = 0;
                    CancelText = Language.Cancel;
                    CloseText = null;
                    SelectedTab = 1;
                    // Windows Installer works synchronously; its progress comes back through the model's events.
                    step = () => ThreadPool.QueueUserWorkItem(o => _model.InstallUpdate());
                    break;
                case UpdateStateEnum.INSTALLATION_COMPLETE:
                    Header = Language.UpdateCompleteTitle;
                    Message = Language.UpdateCompleteSubtitle;
                    VersionText = version;
                    ReleaseNotesText = Language.ViewReleaseNotes;
                    Uri notes;
                    // Only an absolute URL is kept; a relative, malformed or missing one gives a
                    // null location.
                    ReleaseNotesLocation = Uri.TryCreate(_updateInfo.ReleaseNotesUrl, UriKind.Absolute, out notes) ? notes : null;
                    break;
            }
            // A null name tells bindings that every property changed, including Description and
            // Billboard.
            OnPropertyChanged(null);
            ShowView(state);
            // Last, as the step may move the state on at once (a connection error).
            if (step != null)
                step();
        }

        /// <summary>
        /// Picks the window for a state and makes it the only one open. The new window is shown
        /// before the old one closes.
        /// </summary>
        private void ShowView(UpdateStateEnum state)
        {
            // A check without progress shows nothing until there is an update.
            bool silent = !DisplayCheckingProgress && (state == UpdateStateEnum.CHECKING_FOR_UPDATES ||
                state == UpdateStateEnum.NO_UPDATES_AVAILABLE || state == UpdateStateEnum.ERROR_GETTING_UPDATE);
            Window view = null;
            if (!silent)
            {
                // INITIAL_STATE and the startup states match no case, so they leave view null and
                // only close the current window.
                switch (state)
                {
                    case UpdateStateEnum.CHECKING_FOR_UPDATES: view = new CheckingForUpdatesView(); break;
                    case UpdateStateEnum.NO_UPDATES_AVAILABLE: view = new NoUpdatesAvailableView(); break;
                    case UpdateStateEnum.ERROR_GETTING_UPDATE:
                    case UpdateStateEnum.ERROR_DOWNLOADING_UPDATE: view = new ErrorGettingUpdateView(); break;
                    case UpdateStateEnum.ERROR_DISK_FULL: view = new ErrorDiskFullView(); break;
                    case UpdateStateEnum.ERROR_INSTALLER_RUNNING: view = new ErrorInstallerRunningView(); break;
                    case UpdateStateEnum.ERROR_ANOTHER_VERSION_INSTALLED: view = new ErrorAnotherVersionInstalledView(); break;
                    case UpdateStateEnum.INSTALLATION_COMPLETE: view = new UpdateCompleteView(); break;
                    case UpdateStateEnum.UPDATE_AVAILABLE:
                    case UpdateStateEnum.DOWNLOADING_UPDATE:
                    case UpdateStateEnum.RESTART_PROMPT:
                    case UpdateStateEnum.INSTALLING_UPDATE:
                        // The four main-flow states share one MainWindowView. Since view equals
                        // _window, the check below keeps it open while offer, download, restart
                        // prompt and install follow on.
                        view = _window as MainWindowView ?? new MainWindowView();
                        break;
                }
            }
            if (view != null)
            {
                view.Title = Language.TitleBar;
                // The window binds to this view model, so EnterState's notifications reach it.
                view.DataContext = this;
                view.Show();
                view.Activate();
            }
            // Closing the previous window after showing the new one avoids a moment with no window
            // open.
            if (_window != null && _window != view)
                _window.Close();
            _window = view;
        }

        /// <summary>
        /// Acts only in UPDATE_AVAILABLE and RESTART_PROMPT; in any other state the button does
        /// nothing here.
        /// </summary>
        private void OnAction()
        {
            switch (UpdateState)
            {
                case UpdateStateEnum.UPDATE_AVAILABLE:
                    UpdateState = UpdateStateEnum.DOWNLOADING_UPDATE;
                    break;
                case UpdateStateEnum.RESTART_PROMPT:
                    // A user who cannot install gets a warning, and the state stays RESTART_PROMPT
                    // so the prompt remains.
                    if (!_model.UserCanInstall())
                    {
                        MessageBox.Show(Language.AdminPrivilegesRequired, Language.TitleBar, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (_model.IsProcessElevated())
                    {
                        // Already elevated, so the install runs in this process.
                        UpdateState = UpdateStateEnum.INSTALLING_UPDATE;
                    }
                    else
                    {
                        // The elevated copy installs what this one downloaded, from this user's data folder.
                        _model.StartElevatedProcess("/install \"" + ConstantFolders.ApplicationData.OriginalPath + "\"");
                    }
                    // After starting the elevated copy, this process does not change the state
                    // here.
                    break;
            }
        }

        /// <summary>
        /// Cancel skips an offer, asks before stopping a download or install, and ends the flow in
        /// every other state.
        /// </summary>
        private void OnCancel()
        {
            switch (UpdateState)
            {
                case UpdateStateEnum.UPDATE_AVAILABLE:
                    // Recorded in the model first. A later automatic check then reports this
                    // update as skipped, and the UpdateAvailable handler ignores it.
                    _model.SkipUpdate();
                    UpdateState = UpdateStateEnum.INITIAL_STATE;
                    break;
                case UpdateStateEnum.DOWNLOADING_UPDATE:
                    // Pauses the transfer while the dialog is open. Answering No resumes it
                    // through ReInstateInstall.
                    _model.StallInstall();
                    if (MessageBox.Show(Language.DoYouWantToCancel, Language.TitleBar, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Must be set before CancelDownload so the DownloadComplete handler sees
                        // it when the download ends with an error.
                        _cancelling = true;
                        _model.CancelDownload();
                    }
                    else
                    {
                        _model.ReInstateInstall();
                    }
                    break;
                case UpdateStateEnum.INSTALLING_UPDATE:
                    // The installer waits during the question. A confirmed cancel reports its
                    // outcome through InstallComplete, which sets the next state.
                    _model.PauseInstaller();
                    if (MessageBox.Show(Language.DoYouWantToCancel, Language.TitleBar, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        _model.CancelInstall();
                    else
                        _model.ResumeInstaller();
                    break;
                default:
                    // Error, no-update and completion windows: cancel simply ends the flow and
                    // closes the window.
                    UpdateState = UpdateStateEnum.INITIAL_STATE;
                    break;
            }
        }

        /// <summary>
        /// Leaving the restart prompt tells the model to keep the downloaded install for later.
        /// </summary>
        private void OnClose()
        {
            // Closing the prompts after a download leaves the install for the next start.
            if (UpdateState == UpdateStateEnum.RESTART_PROMPT)
                _model.CloseLater();
            // INITIAL_STATE has no view, so ShowView closes whatever window is open.
            UpdateState = UpdateStateEnum.INITIAL_STATE;
        }
    }
}
