/*
 * Provides settings view models for three translator kinds, all built on
 * TranslatorSettingViewModel. Each is constructed either with an endpoint and category and then
 * passed to Initialize, or directly from settings data. Initialize throws when the config's
 * Component or TargetEndpoint differs from the values given at construction. Until initialization
 * succeeds, VerifyInitialized makes the getters return defaults and the setters do nothing. The
 * generic model runs ConfigurePimTranslator on a background worker and blocks both commands while
 * it runs. The Google model saves its settings data on Apply. The GroupWise model holds an edited
 * password until it is applied, checks credentials in a modal retry loop, and loads address books
 * on the dispatcher.
 */
using System.ComponentModel;
using System.Windows.Controls;
using CalneVio.DataSync.PiSynchFacade;

using CalneVio.Common;

using CalneVio.DataSync.Organizer.Model;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class GenericTranslatorSettingsViewModel : TranslatorSettingViewModel
    {
        /// <summary>
        /// Set in Initialize and used by both background operations, so the commands exist only
        /// after Initialize has run.
        /// </summary>
        private IAdvancedSynchConfiguration ConfigBase;

        public string SettingDescription { get; private set; }

        public CommandBase ChangeSettingsCommand { get; protected set; }

        public CommandBase ChangeDataSourceCommand { get; protected set; }

        /// <summary>
        /// True from the start of a configure operation until its RunWorkerCompleted handler runs.
        /// While it is true, both Can methods return false.
        /// </summary>
        public bool OperationInProgress { get; private set; }

        internal GenericTranslatorSettingsViewModel(Endpoint endpoint, PiCategory category)
        {
            _endpoint = endpoint;
            _component = category;
            IsValid = true;
        }

        public override void Initialize(IAdvancedSynchConfiguration configBase)
        {
            // The base call runs before the mismatch check, and the check throws before any state
            // of this class is set.
            base.Initialize(configBase);

            if (_component != configBase.Component ||
                _endpoint != configBase.TargetEndpoint)
            {
                throw new System.InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
            }

            ConfigBase = configBase;
            IsInitialized = true;
            ChangeSettingsCommand = new CommandBase(OnChangeTranslatorSettings, CanChangeTranslatorSettings);
            // ChangeDataSourceCommand is created only when the data source is configurable;
            // otherwise it stays null.
            if (configBase.IsPimDataSourceConfigurable())
            {
                OperationInProgress = false;
                ChangeDataSourceCommand = new CommandBase(OnChangeTranslatorDataSource, CanChangeTranslatorDataSource);
            }
            // Apply and Cancel do nothing here, because all changes go through
            // ConfigurePimTranslator.
            ApplyCommand = new CommandBase(arg => { });
            CancelCommand = new CommandBase(arg => { });
        }

        internal void OnChangeTranslatorSettings(object param)
        {
            OperationInProgress = true;
            var worker = new BackgroundWorker();
            // DoWork runs on a thread-pool thread. RunWorkerCompleted runs on the starting
            // thread's synchronization context when there is one, which is where the flag is
            // cleared.
            worker.DoWork += (sender, args) => { ConfigBase.ConfigurePimTranslator(true); };
            worker.RunWorkerCompleted += (sender, args) => { OperationInProgress = false; };
            worker.RunWorkerAsync();
        }

        internal bool CanChangeTranslatorSettings(object param)
        {
            return VerifyInitialized() && !OperationInProgress;
        }

        internal void OnChangeTranslatorDataSource(object param)
        {
            OperationInProgress = true;
            var worker = new BackgroundWorker();
            // Same flow as OnChangeTranslatorSettings, but it passes false to
            // ConfigurePimTranslator.
            worker.DoWork += (sender, args) => { ConfigBase.ConfigurePimTranslator(false); };
            worker.RunWorkerCompleted += (sender, args) => { OperationInProgress = false; };
            worker.RunWorkerAsync();
        }

        internal bool CanChangeTranslatorDataSource(object param)
        {
            return VerifyInitialized() && !OperationInProgress;
        }
    }

    internal class GoogleSettingsViewModel : TranslatorSettingViewModel
    {
        private GoogleSettingsData _settingsData;

        public string Password
        {
            // Reads and writes go straight to the settings data, which is persisted only when
            // ApplyCommand runs.
            get { return VerifyInitialized() ? _settingsData.Password : string.Empty; }
            set
            {
                if (VerifyInitialized())
                {
                    _settingsData.Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string UserName
        {
            get { return VerifyInitialized() ? _settingsData.UserName : string.Empty; }
            set
            {
                if (VerifyInitialized())
                {
                    _settingsData.UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Takes its component and endpoint from the config itself, so no mismatch check is needed.
        /// If the settings data is not GoogleSettingsData, the cast yields null and the model stays
        /// uninitialized.
        /// </summary>
        internal GoogleSettingsViewModel(IAdvancedSynchConfiguration configBase)
        {
            _component = configBase.Component;
            _endpoint = configBase.TargetEndpoint;
            _settingsData = configBase.GetTranslatorSettingsData() as GoogleSettingsData;
            IsInitialized = (null != _settingsData);
            // Apply does nothing when initialization did not succeed.
            ApplyCommand = new CommandBase(arg =>
            {
                if (null == _settingsData)
                {
                    return;
                }
                // SavePassword is forced on before every save, so Apply always stores the
                // password.
                _settingsData.SavePassword = true;
                _settingsData.SaveGoogle();
            });
            CancelCommand = new CommandBase(arg => { });
        }

        /// <summary>
        /// Used with Initialize, which later loads the settings data and creates the commands.
        /// </summary>
        internal GoogleSettingsViewModel(Endpoint endpoint, PiCategory category)
        {
            _endpoint = endpoint;
            _component = category;
            IsValid = true;
            IsTranslatorInteraction = false;
        }

        public override void Initialize(IAdvancedSynchConfiguration configBase)
        {
            base.Initialize(configBase);

            if (_component != configBase.Component ||
                _endpoint != configBase.TargetEndpoint)
            {
                throw new System.InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
            }

            // Same loading and commands as the config constructor, but reached only after the
            // mismatch check passes.
            _settingsData = configBase.GetTranslatorSettingsData() as GoogleSettingsData;
            IsInitialized = (null != _settingsData);

            ApplyCommand = new CommandBase(arg =>
            {
                if (null == _settingsData)
                {
                    return;
                }
                _settingsData.SavePassword = true;
                _settingsData.SaveGoogle();
            });
            CancelCommand = new CommandBase(arg => { });
        }
    }

    internal class GroupwiseSettingViewModel : TranslatorSettingViewModel
    {
        private GroupWiseSettings _groupwiseSettings;
        /// <summary>
        /// Null means the password has not been edited or read yet. The Password getter seeds it
        /// from the stored value, and it is copied back only through ApplyCredentialChanges.
        /// </summary>
        private string _modifiedPassword;
        private System.Collections.Generic.List<string> _availableAddressbooks;
        private bool _enableContactsSettings;
        private bool _retrievingAddressbooks;
        private bool _isAddressbooksAvailable;

        public string UserName
        {
            get
            {
                return VerifyInitialized() ? _groupwiseSettings.UserName : string.Empty;
            }
            set
            {
                if (VerifyInitialized())
                {
                    _groupwiseSettings.UserName = value;
                    IsModified = true;
                    this.OnPropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get
            {
                if (VerifyInitialized())
                {
                    // For example, with stored password abc, the first read returns abc. Typing
                    // xyz changes only this field, and the store keeps abc until credentials are
                    // applied.
                    if (_modifiedPassword == null)
                    {
                        // Initially display the stored password
                        _modifiedPassword = _groupwiseSettings.Password;
                    }
                    return _modifiedPassword;
                }
                return string.Empty;
            }
            set
            {
                if (VerifyInitialized())
                {
                    _modifiedPassword = value;
                    IsModified = true;
                    OnPropertyChanged("Password");
                }
            }
        }

        public bool SavePassword
        {
            get
            {
                return VerifyInitialized() && _groupwiseSettings.SavePassword;
            }
            set
            {
                if (VerifyInitialized())
                {
                    // Unlike Password, this value is written straight into the settings object,
                    // although it still marks the model as modified.
                    _groupwiseSettings.SavePassword = value;
                    IsModified = true;
                    this.OnPropertyChanged("SavePassword");
                }
            }
        }

        public System.Collections.Generic.List<string> AvailableAddressbooks
        {
            get
            {
                return VerifyInitialized() ? _availableAddressbooks : null;
            }
            private set
            {
                if (VerifyInitialized())
                {
                    _availableAddressbooks = value;
                    // A null list makes this Count read throw. An empty list sets
                    // IsAddressbooksAvailable to false.
                    IsAddressbooksAvailable = _availableAddressbooks.Count > 0;
                    this.OnPropertyChanged("AvailableAddressbooks");
                }
            }
        }

        public string SelectedAddressbook
        {
            get
            {
                return VerifyInitialized() ? _groupwiseSettings.SelectedAddressbook : string.Empty;
            }
            set
            {
                if (VerifyInitialized())
                {
                    _groupwiseSettings.SelectedAddressbook = value;
                    IsModified = true;
                    this.OnPropertyChanged("SelectedAddressbook");
                }
            }
        }

        public bool EnableContactsSettings
        {
            get
            {
                return VerifyInitialized() && _enableContactsSettings;
            }
            private set
            {
                if (VerifyInitialized())
                {
                    _enableContactsSettings = value;
                    this.OnPropertyChanged("EnableContactsSettings");
                    // AddressbooksRetrieved depends on this flag, so its notification is raised as
                    // well.
                    this.OnPropertyChanged("AddressbooksRetrieved");
                }
            }
        }

        public bool RetrievingAddressbooks
        {
            get
            {
                return VerifyInitialized() && EnableContactsSettings && _retrievingAddressbooks;
            }
            private set
            {
                if (VerifyInitialized())
                {
                    _retrievingAddressbooks = value;
                    this.OnPropertyChanged("RetrievingAddressbooks");
                }
            }
        }
        public bool AddressbooksRetrieved
        {
            get
            {
                // True when contacts settings are off. When they are on, it is true only after a
                // non-empty address book list has arrived.
                return VerifyInitialized() && (!EnableContactsSettings || IsAddressbooksAvailable);
            }
        }

        public CommandBase RetrieveAddressbooksCommand { get; private set; }

        public bool IsAddressbooksAvailable
        {
            get
            {
                return VerifyInitialized() && _isAddressbooksAvailable;
            }
            private set
            {
                if (VerifyInitialized())
                {
                    _isAddressbooksAvailable = value;
                    this.OnPropertyChanged("IsAddressbooksAvailable");
                    this.OnPropertyChanged("AddressbooksRetrieved");
                }
            }
        }

        public bool EnablePasswordInput
        {
            get
            {
                // In the interaction dialog, password input is always enabled; on the settings
                // page, it is enabled only when the password is saved.
                return VerifyInitialized() && (IsTranslatorInteraction || SavePassword);
            }
        }

        public bool TogglePasswordOption
        {
            get
            {
                // On the settings page the checkbox means prompt at every sync, so it is checked
                // when SavePassword is false. For example, SavePassword true with
                // IsTranslatorInteraction false gives false. In the dialog, it mirrors
                // SavePassword directly.
                return VerifyInitialized() && (IsTranslatorInteraction ? SavePassword : !SavePassword);
            }
            set
            {
                if (VerifyInitialized())
                {
                    // Goes through the SavePassword setter, which marks the model modified; the
                    // two dependent properties are then refreshed.
                    SavePassword = IsTranslatorInteraction ? value : !value;
                    OnPropertyChanged("EnablePasswordInput");
                    OnPropertyChanged("TogglePasswordOption");
                }
            }
        }

        public string PasswordOptionDescription
        {
            get
            {
                return VerifyInitialized() ? IsTranslatorInteraction ? Organizer.Resources.Language.SavePassword : Organizer.Resources.Language.PromptAtEverySync : string.Empty;
            }
        }

        internal GroupwiseSettingViewModel(Endpoint endpoint, PiCategory component)
        {
            _endpoint = endpoint;
            _component = component;
            IsTranslatorInteraction = false;
            IsValid = true;
        }

        public override void Initialize(IAdvancedSynchConfiguration configBase)
        {
            base.Initialize(configBase);

            if (_component != configBase.Component || _endpoint != configBase.TargetEndpoint)
            {
                throw new System.InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
            }

            _groupwiseSettings = configBase.GetTranslatorSettingsData() as GroupWiseSettings;
            // IsInitialized must be set before EnableContactsSettings, because that setter is
            // ignored while the model is uninitialized. Contacts settings are enabled only for the
            // Contacts component.
            IsInitialized = (null != _groupwiseSettings);
            EnableContactsSettings = (_component == PiCategory.Contacts);
            CreateCommandHandlers();
        }

        /// <summary>
        /// Used for the credential prompt. It wraps an existing settings object, so edits in the
        /// dialog land in that same GroupWiseSettings instance.
        /// </summary>
        internal GroupwiseSettingViewModel(GroupWiseSettings groupwiseSettingsData, bool enableContactsSetting)
        {
            _groupwiseSettings = groupwiseSettingsData;
            IsInitialized = (null != _groupwiseSettings);
            IsValid = true;
            IsTranslatorInteraction = true;
            EnableContactsSettings = enableContactsSetting;
            CreateCommandHandlers();
        }

        private void CreateCommandHandlers()
        {
            ApplyCommand = new CommandBase(ApplyChanges);
            CancelCommand = new CommandBase(CancelChanges);

            // Created after the settings field is set, because CanRetrieveAddressBooks reads it.
            RetrieveAddressbooksCommand = new CommandBase(RetrieveAddressBooks, CanRetrieveAddressBooks);
        }

        /// <summary>
        /// When the model is uninitialized, this returns false and leaves both messages unchanged.
        /// </summary>
        public override bool ValidateSettings(ref string errorMessage, ref string errorDetails)
        {
            bool thePasswordIsValid = false;
            if (VerifyInitialized())
            {
                thePasswordIsValid = ValidateCredentials();
                if (!thePasswordIsValid)
                {
                    errorMessage = Organizer.Resources.Language.ServiceCredentialsInvalid;
                    errorDetails = Organizer.Resources.Language.OperationFailedCredentialsRequired;
                }
            }
            return thePasswordIsValid;
        }

        private bool ValidateCredentials()
        {
            bool thePasswordIsValid = false;
            if (null != _groupwiseSettings)
            {
                // Pending password edits are pushed first, so IsPasswordValid judges the current
                // input.
                ApplyCredentialChanges();

                thePasswordIsValid = _groupwiseSettings.IsPasswordValid;
                if (!thePasswordIsValid)
                {
                    // Shares _groupwiseSettings with this model and turns contacts settings off,
                    // so the prompt edits only credentials.
                    var groupwiseSettingsViewModel = new GroupwiseSettingViewModel(_groupwiseSettings, false);
                    var headLine = string.Format(
                        Organizer.Resources.Language.TranslatorCredentialPromptHeadline,
                        OrganizerModel.GetEndPointNames(Endpoint.Partner));

                    var description = string.Format(
                        Organizer.Resources.Language.TranslatorCredentialPromptDescription,
                        OrganizerModel.GetEndPointNames(Endpoint.Partner));

                    var title = Organizer.Resources.Language.TranslatorInteractionWindowTitle;

                    var interactionViewModel = new TranslatorInteractionViewModel(title, headLine, description, groupwiseSettingsViewModel);

                    bool cancelled = false;
                    // Dispatcher.Invoke blocks until each dialog closes, so cancelled and the
                    // settings flags are already updated when the loop condition is checked again.
                    while (!thePasswordIsValid && !cancelled)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.SendOrPostCallback(delegate
                            {
                                var credentialsView = new View.TranslatorInteractionView(interactionViewModel)
                                {
                                    Owner = SyncWindowUtility.GetActiveWindow()
                                };

                                credentialsView.ShowDialog();
                            }), null);

                        // Cancelling the credential prompt ends validation at once, without
                        // showing the error box.
                        if (_groupwiseSettings.IsCanceled)
                        {
                            return false;
                        }

                        thePasswordIsValid = _groupwiseSettings.IsPasswordValid;
                        if (!thePasswordIsValid)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                new System.Threading.SendOrPostCallback(delegate
                                {
                                    var errorViewModel = new Common.ViewModel.DesktopMessageBoxViewModel(System.Windows.MessageBoxButton.OKCancel);
                                    var errorView = new Common.View.DesktopDialogWindow(errorViewModel);

                                    errorViewModel.MessageText = Organizer.Resources.Language.ServiceCredentialsInvalid;
                                    errorViewModel.ExplanationText = Organizer.Resources.Language.SyncOptionErrorDescription; 
                                    errorViewModel.Image = "/CalneVio.Common;component/Resources/error.png";
                                    errorView.Owner = SyncWindowUtility.GetActiveWindow();

                                    errorView.ShowDialog();                                    

                                    // Any result other than OK, including closing the box, ends
                                    // the loop with an invalid result.
                                    cancelled = errorViewModel.Result != System.Windows.MessageBoxResult.OK;
                                }), null);
                        }
                    }
                }
            }

            return thePasswordIsValid;
        }

        private void ApplyCredentialChanges()
        {
            if (null != _groupwiseSettings)
            {
                // Only save changes if isModified is set
                if (IsModified && null != _modifiedPassword)
                {
                    // Save the password
                    _groupwiseSettings.Password = _modifiedPassword;
                }
            }
        }

        private void ApplyChanges(object parameter)
        {
            if (null != _groupwiseSettings)
            {
                // Only save changes if isModified is set
                if (IsModified)
                {
                    // The password is copied in before Save, so a single save persists it together
                    // with the other edited fields.
                    ApplyCredentialChanges();

                    _groupwiseSettings.Save();
                }
            }
        }


        private void CancelChanges(object parameter)
        {
            if (null != _groupwiseSettings)
            {
                _groupwiseSettings.Cancel();
                // Clearing the edit makes the next Password read reload the stored value.
                _modifiedPassword = null;
                IsModified = false;
            }
        }

        private void RetrieveAddressBooks(object parameter)
        {
            // The busy flag is raised at once, and the actual fetch is queued on the dispatcher at
            // Background priority.
            RetrievingAddressbooks = true;


            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate
                {
                    LogService.Logger.DebugFormat("Enlisting Groupwise Address Books");

                    // Save any SettingsData associated with control
                    ApplyChanges(null);

                    AvailableAddressbooks = _groupwiseSettings.AvailableAddressbooks;
                    RetrievingAddressbooks = false;

                }), null);
        }

        private bool CanRetrieveAddressBooks(object parameter)
        {
            // On the settings page, only contacts settings matter. In the interaction dialog, the
            // settings' own category must also be Contacts, and the credential prompt above always
            // disables contacts settings, so it returns false there.
            return (EnableContactsSettings && _groupwiseSettings != null && ((_groupwiseSettings.PiCategory == PiCategory.Contacts) || !IsTranslatorInteraction));
        }
    }
}
