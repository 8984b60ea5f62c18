/*
 * Edits the calendar file path held by a WinNativeAppSettings object for a native Windows calendar
 * or tasks translator. The path is loaded lazily from the settings into _selectedCalendarFile and
 * edited through the property or a file browser. It is written back only by
 * ApplyCalendarFileChanges, which ApplyChanges follows with Save. Either the constructor taking
 * settings is used, or the endpoint/category constructor followed by Initialize, which fetches the
 * settings from the configuration and creates the commands. ValidateCalendarFile loops through
 * modal prompts, each hosting a second view model over the same settings object, until the file
 * exists or the user cancels.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;

using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// ViewModel for the WinNativeAppSettingView UI.
    /// </summary>
    internal class WinNativeAppSettingViewModel : TranslatorSettingViewModel
    {
        #region Properties

        /// <summary>
        /// SettingsDataObject
        /// </summary>
        private WinNativeAppSettings SettingsDataObject { get; set; }

        /// <summary>
        /// Name of the calendar data source file
        /// </summary>
        public string CalendarFilePath
        {
            get
            {
                // The first read copies the stored name into both fields, keeping the original for
                // cancelling and for change detection. If the setter runs before any read, the
                // original stays null, so any later non-null selection counts as a change.
                if (_selectedCalendarFile == null && SettingsDataObject != null)
                {
                    _originalCalendarFile = SettingsDataObject.CalendarFileName;
                    _selectedCalendarFile = _originalCalendarFile;
                }
                return _selectedCalendarFile;
            }
            set
            {
                _selectedCalendarFile = value;
                // Any assignment marks the model as modified, even one with the same value;
                // ApplyCalendarFileChanges still skips writing when the value equals the original.
                IsModified = true;
                OnPropertyChanged("CalendarFilePath");
            }
        }

        #endregion Properties



        #region Commands

        /// <summary>
        /// Created only by CreateCommandHandlers, so this is null after the endpoint/category
        /// constructor until Initialize runs.
        /// </summary>
        public CommandBase BrowseCalendarFileCommand { get; private set; }

        #endregion Commands


        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="winNativeAppSettings"></param>
        public WinNativeAppSettingViewModel(WinNativeAppSettings winNativeAppSettings)
        {
            SettingsDataObject = winNativeAppSettings;
            // Initialized only when a settings object was supplied; ApplyChanges and
            // BrowseCalendarFile act only when VerifyInitialized passes.
            IsInitialized = (null == SettingsDataObject) ? false : true;               
            CreateCommandHandlers();
            IsModified = false;
        }


        /// <summary>
        /// Constructor used when data object is not available.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="category"></param>
        public WinNativeAppSettingViewModel(Endpoint endpoint, PiCategory category)
        {
            // Stores the identity that Initialize checks later; this constructor leaves the
            // settings object null and creates no commands.
            this._endpoint = endpoint;
            this._component = category;
            // Only NativeCalendar and NativeTasks are accepted; any other category makes
            // ValidateSettings fail at once.
            IsValid = category == PiCategory.NativeCalendar || category == PiCategory.NativeTasks;
            IsModified = false;
        }


        #endregion Constructors


        #region Intitialization

        /// <summary>
        /// Associates this view model with the given configuration and loads its Windows native settings data.
        /// The configuration's component and target endpoint must match those of this view model.
        /// </summary>
        /// <param name="configBase"></param>
        public override void Initialize(IAdvancedSynchConfiguration configBase)
        {
            base.Initialize(configBase);

            // Rejects a configuration whose component or target endpoint differs from those given
            // to the constructor, throwing instead of loading its settings.
            if (this._component != configBase.Component ||
                this._endpoint != configBase.TargetEndpoint)
            {
                throw new InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
            }
            // The as-cast yields null for settings of another type, which leaves the model
            // uninitialized rather than throwing.
            SettingsDataObject = configBase.GetTranslatorSettingsData() as WinNativeAppSettings;
            IsInitialized = SettingsDataObject == null? false : true;
            // The commands are created here because the endpoint/category constructor created
            // none.
            CreateCommandHandlers();
            IsModified = false;
        }


        /// <summary>
        /// Establish  connections between properties and command handlers.
        /// </summary>
        private void CreateCommandHandlers()
        {
            ApplyCommand = new CommandBase(ApplyChanges);
            CancelCommand = new CommandBase(CancelChanges);
            BrowseCalendarFileCommand = new CommandBase(BrowseCalendarFile);
        }


        #endregion Initialization


        #region ValidateSettings method

        /// <summary>
        /// Check whether the settings values are valid
        /// </summary>
        /// <param name="errorMessage">headline</param>
        /// <param name="errorDetails">description</param>
        /// <returns>true if valid</returns>
        public override bool ValidateSettings(ref string errorMessage, ref string errorDetails)
        {
            bool ret = true;
            // An invalid category returns false without filling errorMessage or errorDetails, so
            // callers keep whatever values they passed in.
            if (!IsValid)
            {
                return false;
            }

            // May show modal prompts and block until the user supplies an existing file or
            // cancels.
            ret = ValidateCalendarFile();
            if (!ret)
            {
                // These are set only on failure; on success the ref arguments are left unchanged.
                errorMessage = Language.WinCalendarFileErrorHeadline;
                errorDetails = Language.WinCalendarFileErrorDescription;
            }
            return ret;
        }


        /// <summary>
        /// Check whether the calendar file path is valid; prompt the user for a valid file otherwise.
        /// </summary>
        private bool ValidateCalendarFile()
        {
            // Stays false when there is no settings object, so validation fails without prompting.
            bool calendarFileValid = false;

            if (SettingsDataObject != null)
            {
                // Pushes any pending edit into the settings object first, so the check below sees
                // the user's latest choice rather than the stored value.
                this.ApplyCalendarFileChanges();
                string calendarCheck = SettingsDataObject.CalendarFileName;

                // Valid means non-empty and naming an existing file; for example, a path to a
                // deleted file fails the same way an empty one does.
                calendarFileValid = !string.IsNullOrEmpty(calendarCheck) && File.Exists(calendarCheck);

                if (!calendarFileValid)
                {
                    // The prompt edits through a second view model that shares this settings
                    // object, so whatever its ApplyCommand writes is visible through
                    // SettingsDataObject here.
                    WinNativeAppSettingViewModel settingsViewModel
                        = new WinNativeAppSettingViewModel(SettingsDataObject);

                    string headline = Language.WinCalendarFileLocationPromptHeadline;
                    string detail = Language.WinCalendarFileLocationPromptDescription;
                    string title = Language.TranslatorInteractionWindowTitle;
                    // Built once and reused by every pass of the loop, so each prompt shows the
                    // same embedded model.
                    TranslatorInteractionViewModel interactionViewModel
                        = new TranslatorInteractionViewModel
                           (title, headline, detail, settingsViewModel);
                    bool cancelled = false;
                    // Ends when the file is valid, when the settings report IsCanceled after a
                    // prompt, or when the user answers anything but OK in the error box.
                    while (!calendarFileValid && !cancelled)
                    {
                        // Invoke runs synchronously on the dispatcher thread, so this method waits
                        // until the modal prompt has closed before it re-reads the settings.
                        this.Dispatcher.Invoke
                        (
                            DispatcherPriority.Send,
                            new System.Threading.SendOrPostCallback
                            (
                                delegate(object state)
                                {
                                    View.TranslatorInteractionView view
                                        = new View.TranslatorInteractionView(interactionViewModel);
                                    // Explicitly set the owner for truly modal interaction with user.
                                    view.Owner = SyncWindowUtility.GetActiveWindow();
                                    // ShowDialog returns once the interaction view model has
                                    // raised CompleteEvent from OK or Cancel and the view has
                                    // closed.
                                    view.ShowDialog();
                                }
                            ),   // End method sink
                            null
                        );
                        // If the user clicked "Cancel", or canceled via the window close button...
                        if (SettingsDataObject.IsCanceled)
                        {
                            // User canceled after invalid Calendar information was provided; discontinue sync prep, exit.
                            return false;
                        }
                        // If the file selection was valid, move forward;
                        // otherwise, attempt to prompt the user again.
                        calendarCheck = SettingsDataObject.CalendarFileName;
                        // Re-reads the settings object, which the prompt's apply may have updated.
                        calendarFileValid = !string.IsNullOrEmpty(calendarCheck) && File.Exists(calendarCheck);
                        if (!calendarFileValid)
                        {
                            // Invoke is synchronous, so cancelled is assigned before the loop
                            // condition reads it again.
                            this.Dispatcher.Invoke
                            (
                                DispatcherPriority.Send,
                                new System.Threading.SendOrPostCallback
                                (
                                    delegate(object state)
                                    {
                                        DesktopMessageBoxViewModel msgBoxViewModel
                                            = new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel);

                                        DesktopDialogWindow msgBox = new DesktopDialogWindow(msgBoxViewModel);
                                        msgBoxViewModel.MessageText = Language.WinCalendarFileErrorHeadline;
                                        msgBoxViewModel.ExplanationText = Language.WinCalendarFileErrorDescription;
                                        msgBoxViewModel.Image = "/CalneVio.Common;component/Resources/error.png";
                                        // Explicitly set the owner for truly modal interaction with user.
                                        msgBox.Owner = SyncWindowUtility.GetActiveWindow();
                                        msgBox.ShowDialog();
                                        // Cancel is assumed; only an explicit OK result keeps the
                                        // loop prompting, so closing the box any other way ends
                                        // it.
                                        cancelled = true;
                                        if (msgBoxViewModel.Result == MessageBoxResult.OK)
                                        {
                                            cancelled = false;
                                        }
                                    }
                                ),
                                null
                            );
                        }
                    }
                }
            }

            // False when there was no settings object, or when the user left the error box with
            // the path still invalid.
            return calendarFileValid;
        }

        #endregion ValidateSettings


        #region Implementation of base class methods

        /// <summary>
        /// Applying the changes that the user has made.
        /// </summary>
        /// <param name="parameter">Not used</param>
        private void ApplyChanges(object parameter)
        {
            // Nothing is written or saved unless the model is initialized and modified.
            if (VerifyInitialized())
            {
                if (IsModified)
                {
                    // The write comes before Save so a changed path is persisted; an unchanged
                    // path still leads to Save while IsModified is set.
                    ApplyCalendarFileChanges();
                    SettingsDataObject.Save();
                }
            }
        } //EOM ApplyChanges


        /// <summary>
        /// Undo changes in the current view.
        /// </summary>
        /// <param name="parameter">Not used</param>
        private void CancelChanges(object parameter)
        {
            if (SettingsDataObject != null)
            {
                // The settings object is cancelled first, then the selection is restored to the
                // name loaded originally.
                SettingsDataObject.Cancel();
                _selectedCalendarFile = _originalCalendarFile;
                IsModified = false;
            }
        } // CancelChanges


        /// <summary>
        /// Apply changes in the current view.
        /// </summary>
        private void ApplyCalendarFileChanges()
        {
            // Writes only when an edit differs from the loaded value; for example, choosing the
            // file already stored leaves CalendarFileName untouched.
            if (SettingsDataObject != null && IsModified && _selectedCalendarFile != _originalCalendarFile)
            {
                SettingsDataObject.CalendarFileName = _selectedCalendarFile;
            }
        } // ApplyCalendarFileChanges


        #endregion Implementation of base class methods

        #region Command Handlers

        /// <summary>
        /// Browse for the calendar source file
        /// </summary>
        /// <param name="parameter">Not used</param>
        internal void BrowseCalendarFile(object parameter)
        {
            if (VerifyInitialized())
            {
                // BeginInvoke followed by Wait blocks the caller until the dialog code has run on
                // the dispatcher thread.
                Dispatcher.BeginInvoke
                (
                    DispatcherPriority.Send,
                    new System.Threading.SendOrPostCallback
                    (
                        delegate(object state)
                        {
                            OpenFileDialog openDlg = new OpenFileDialog();
                            openDlg.CheckFileExists = true;
                            openDlg.CheckPathExists = true;
                            openDlg.Multiselect = false;
                            // The filter comes from the settings object, so this handler needs an
                            // initialized model.
                            openDlg.Filter = SettingsDataObject.CalendarBrowseDialogFilter;
                            openDlg.Title = Language.WinCalendarFileLocationPromptHeadline;
                            // The dialog is prefilled with the current folder and file only when
                            // that path exists; otherwise it opens at its default location.
                            if (File.Exists(CalendarFilePath))
                            {
                                // Prepare file-oriented initial path specification.
                                openDlg.InitialDirectory = Path.GetDirectoryName(CalendarFilePath);
                                openDlg.FileName = Path.GetFileName(CalendarFilePath);
                            }

                            bool? result = openDlg.ShowDialog(SyncWindowUtility.GetActiveWindow());
                            // ShowDialog returns true only when the user confirms a file; a cancel
                            // or a null result leaves the path unchanged.
                            if (result.HasValue && result.Value == true)
                            {
                                // The property setter already raises change notification and sets
                                // IsModified.
                                CalendarFilePath = openDlg.FileName;
                                IsModified = true;
                            }
                        }
                    ),
                    null
                ).Wait();
            }
        }

        #endregion Command Handlers


        #region Implementation

        /// <summary>
        /// Loaded from the settings on the first read of CalendarFilePath; it is the baseline for
        /// cancelling and for change detection.
        /// </summary>
        private string _originalCalendarFile;
        /// <summary>
        /// The pending path; null until the first read or assignment.
        /// </summary>
        private string _selectedCalendarFile;

        #endregion Implementation
    } //EOC WinNativeAppSettingViewModel
}
