/*
 * Runs a modal dialog for one device in which the user can pick, edit, add and delete data-modem
 * connection profiles. The chosen profile is stored per device in configuration. ShowView builds
 * the view and calls Refresh. Refresh reads DataModemProfileManager.Profiles on a thread-pool
 * task, then LoadProfiles(true) runs on the dispatcher and chooses a profile: the stored Uid, else
 * an enabled carrier profile matching the device, else the first one. Setting CurrentProfile
 * copies the profile's credentials and prompts into the two hint-box models. The commands check
 * InProgress and CurrentProfile before they run. OK stores the selected Uid and commits the
 * configuration; a false DialogResult rolls it back.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentResource = CalneVio.IPModem.Resources;
using ComponentView = CalneVio.IPModem.View;
using Common = CalneVio.Common;
using MessageBox = CalneVio.Common.Dialogs.MessageDialogBox;
using Microsoft.Practices.Unity;
using CalneVio.Common.ViewModel;
using CalneVio.IPModem.View;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Tasks;

namespace CalneVio.IPModem.ViewModel
{
    public class IPModemConnectionViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// SaveConfiguration on this service is called only from OkExecute, after the manager has
        /// committed.
        /// </summary>
        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Holds the device sections and settings; Commit in OkExecute and Rollback in ShowView
        /// decide whether changes made while the dialog is open persist.
        /// </summary>
        private readonly ConfigurationManager _configurationManager;
        /// <summary>
        /// Set by ShowView and cleared once the dialog closes, so OkExecute and AddExecute only
        /// work while the dialog is shown.
        /// </summary>
        private IPModemConnectionView _view;
        private readonly IDevice _currentDevice;
        /// <summary>
        /// Device section keyed by the device PIN as a string; stays null when the view model is
        /// built without a device.
        /// </summary>
        private readonly ConfigurationSection _pinSection;
        /// <summary>
        /// Child "IPModem" section of the PIN section; when it is null no profile choice is
        /// remembered.
        /// </summary>
        private readonly ConfigurationSection _ipModemSection;
        /// <summary>
        /// Integer setting "CurrentProfile" holding the Uid of the last confirmed profile, created
        /// by LoadProfiles with 0 meaning none chosen.
        /// </summary>
        private ConfigurationSetting _currentProfileSetting;
        private IDataModemConnectionProfile _currentProfile;

        #endregion

        #region Properties
        public IPModemMainViewModel MainViewModel { get; set; }
        public IUnityContainer UnityContainer { get; set; }
        
        public Common.CommandBase OkCommand { get; private set; }
        public Common.CommandBase SaveCommand { get; private set; }
        public Common.CommandBase AddCommand { get; private set; }
        public Common.CommandBase DeleteCommand { get; private set; }
        public Common.CommandBase OpenHelpLinkCommand { get; private set; }

        /// <summary>
        /// Created by ShowView before the view and set back to null after the dialog closes.
        /// </summary>
        public UserControl KeepActiveView { get; set; }

        public HintTextBoxControlModel UserHintTextBoxModel { get; set; }
        public HintTextBoxControl UserHintTextBox { get; set; }

        public HintPasswordBoxControlModel PasswordHintPasswordBoxModel { get; set; }
        public HintPasswordBoxControl PasswordHintPasswordBox { get; set; }

        public IDevice CurrentDevice
        {
            get
            {
                return _currentDevice;
            }
        }

        public string ProfileCarrierHelpLink { get; set; }
        public string ProfileCarrierHelpText { get; set; }

        /// <summary>
        /// APN editing is allowed only for a user profile; carrier profiles and the no-profile case
        /// return false.
        /// </summary>
        public bool EnableAPNTextBox
        {
            get
            {
                if (CurrentProfile != null)
                {
                    return !CurrentProfile.IsCarrierProfile;
                }
                return false;
            }
        }

        public Visibility ShowProfileCarrierHelp
        {
            get
            {
                if (!string.IsNullOrEmpty(ProfileCarrierHelpLink))
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public IDataModemConnectionProfiles Profiles { get; set; }

        /// <summary>
        /// Plain auto-property with no notification, so every writer raises "ShowWaiting" itself
        /// after changing it.
        /// </summary>
        public bool InProgress { get; set; }

        public Visibility ShowWaiting
        {
            get
            {
                if (!InProgress)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Becomes true as soon as Profiles is assigned, even when the list is empty.
        /// </summary>
        public bool ProfilesEnable
        {
            get
            {
                if (Profiles != null)
                    return true;
                return false;
            }
        }

        public IDataModemConnectionProfile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }

            // The code below only ever sets EnableTextBox and HasHintText to true, so for a
            // carrier profile the read-only and no-prompt cases depend on the two Reset calls.
            // Assigning null leaves both models reset and the help link cleared.
            set
            {
                UserHintTextBoxModel.Reset();
                PasswordHintPasswordBoxModel.Reset();

                ProfileCarrierHelpLink = null;
                ProfileCarrierHelpText = null;

                _currentProfile = value;

                if (_currentProfile != null)
                {
                    UserHintTextBoxModel.Text = _currentProfile.UserName;
                    PasswordHintPasswordBoxModel.Text = _currentProfile.Password;
                    if (_currentProfile.IsCarrierProfile)
                    {
                        // A profile reporting IsCarrierProfile must implement the carrier
                        // interface, or this cast throws InvalidCastException.
                        IDataModemCarrierConnectionProfile currentProfile = (IDataModemCarrierConnectionProfile)_currentProfile;
                        
                        if (!currentProfile.UserNameReadOnly)
                        {
                            UserHintTextBoxModel.EnableTextBox = true;
                        }

                        if (!string.IsNullOrEmpty(currentProfile.PromptUserName))
                        {
                            UserHintTextBoxModel.HasHintText = true;
                            UserHintTextBoxModel.HintText = currentProfile.PromptUserName;
                        }

                        if (!currentProfile.PasswordReadOnly)
                        {
                            PasswordHintPasswordBoxModel.EnableTextBox = true;
                        }

                        if (!string.IsNullOrEmpty(currentProfile.PromptPassword))
                        {
                            PasswordHintPasswordBoxModel.HasHintText = true;
                            PasswordHintPasswordBoxModel.HintText = currentProfile.PromptPassword;
                        }

                        ProfileCarrierHelpLink = currentProfile.CarrierHelpLink;

                        if (!string.IsNullOrEmpty(ProfileCarrierHelpLink))
                        {
                            // Help text is built only when a link exists; it fills the resource
                            // format with the carrier profile's name.
                            ProfileCarrierHelpText = string.Format(ComponentResource.Language.IPModemConnectionProfileCarrierHelp, currentProfile.Name);
                        }
                    }
                    else
                    {
                        UserHintTextBoxModel.EnableTextBox = true;
                        PasswordHintPasswordBoxModel.EnableTextBox = true;
                    }
                }

                // These derived properties all read _currentProfile, so they are announced again.
                // The requery makes Save, Delete, OK and Help re-evaluate against the new
                // selection.
                OnPropertyChanged("EnableAPNTextBox");
                OnPropertyChanged("ProfileCarrierHelpText");
                OnPropertyChanged("ShowProfileCarrierHelp");
                OnPropertyChanged("CurrentProfile");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// currentDevice may be null; then no configuration sections are loaded and the profile
        /// choice is neither restored nor stored.
        /// </summary>
        public IPModemConnectionViewModel(IPModemMainViewModel mainViewModel, IUnityContainer unityContainer, IDevice currentDevice)
        {
            MainViewModel = mainViewModel;
            UnityContainer = unityContainer;

            _currentDevice = currentDevice;

            _configurationService = unityContainer.Resolve<ConfigurationService>();
            _configurationManager = unityContainer.Resolve<ConfigurationManager>();
            
            UserHintTextBoxModel = new HintTextBoxControlModel();
            UserHintTextBox = new HintTextBoxControl(UserHintTextBoxModel);

            PasswordHintPasswordBoxModel = new HintPasswordBoxControlModel();
            PasswordHintPasswordBox = new HintPasswordBoxControl(PasswordHintPasswordBoxModel);

            if (currentDevice != null)
            {
                // Sections nest as device configuration, then the PIN, then "IPModem", and are
                // created if they don't exist yet.
                _pinSection = _configurationManager.LoadOrCreateConfigurationSection(
                    _configurationManager.DeviceConfiguration,
                    _currentDevice.PIN.ToString());

                _ipModemSection = _configurationManager.LoadOrCreateConfigurationSection(
                    _pinSection,
                    "IPModem");
            }

            // OK and Add share CanExecute, so both are disabled while profiles load or while no
            // profile is selected.
            OkCommand = new Common.CommandBase(p => OkExecute(), p => CanExecute());
            SaveCommand = new Common.CommandBase(p => SaveExecute(), p => SaveCanExecute());
            AddCommand = new Common.CommandBase(p => AddExecute(), p => CanExecute());
            DeleteCommand = new Common.CommandBase(p => DeleteExecute(), p => DeleteCanExecute());
            OpenHelpLinkCommand = new Common.CommandBase(p => OpenHelpLinkExecute(), p => OpenHelpLinkCanExecute());
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Refresh's completion calls this with TryMatch true; GetCurrentProfile calls it with
        /// false, which selects only when a stored Uid exists.
        /// </summary>
        internal void LoadProfiles(bool TryMatch)
        {
            if (_currentDevice != null && _ipModemSection != null)
            {
                // Created with default 0 the first time, so a new device starts with no stored
                // selection.
                _currentProfileSetting = _configurationManager.LoadOrCreateConfigurationSetting<int>(
                    _ipModemSection,
                    "CurrentProfile",
                    0);
            }

            if (Profiles != null && Profiles.Count > 0)
            {
                OnPropertyChanged("Profiles");
                uint selectedProfile = 0;
                
                if (_currentProfileSetting != null)
                {
                    // The stored int is cast to uint to compare with Uid; for example, a stored 7
                    // selects the enabled profile whose Uid is 7.
                    selectedProfile = (uint)_currentProfileSetting.GetValue<int>(0);
                }

                // Without matching and with nothing stored, the method returns before selecting
                // anything and before raising ProfilesEnable.
                if (!TryMatch && selectedProfile == 0)
                {
                    return;
                }

                IDataModemConnectionProfile theDefaultCarrierProfile = null;

                // Try to find matching profile to current provider and network
                foreach (IDataModemConnectionProfile profile in Profiles)
                {
                    // Disabled profiles are skipped in both the Uid search and the carrier search.
                    if (profile.IsEnabled)
                    {
                        // Once a Uid is stored, only that Uid is looked for. If it no longer
                        // exists, for example after a delete, the loop selects nothing and the
                        // fallback below takes the first profile.
                        if (selectedProfile > 0)
                        {
                            if (profile.Uid == selectedProfile)
                            {
                                CurrentProfile = profile;
                                break;
                            }
                        }
                        else
                        {
                            if (profile.IsCarrierProfile)
                            {
                                IDataModemCarrierConnectionProfile carrierProfile = (IDataModemCarrierConnectionProfile)profile;
                                
                                // A carrier profile qualifies only when the device reports a
                                // vendor ID that the profile supports.
                                if (_currentDevice != null && _currentDevice.VendorID.HasValue)
                                {
                                    if (carrierProfile.IsVendorSupported((uint)_currentDevice.VendorID))
                                    {
                                        // Keeps the last vendor match seen as a fallback. A
                                        // profile that also supports the device's radio network is
                                        // selected at once. Example: A matches vendor only and B
                                        // matches vendor and network, so B is chosen; with A
                                        // alone, A is chosen after the loop.
                                        theDefaultCarrierProfile = profile;
                                        
                                        if (carrierProfile.IsNetworkSupported(_currentDevice.Radio))
                                        {
                                            CurrentProfile = profile;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Refresh clears CurrentProfile first, so this fallback runs whenever the loop
                // found no match.
                if (CurrentProfile == null)
                {
                    if (theDefaultCarrierProfile != null)
                    {
                        CurrentProfile = theDefaultCarrierProfile;
                    }
                    else
                    {
                        // The first profile is taken regardless of IsEnabled.
                        CurrentProfile = Profiles.ElementAt(0);
                    }
                }

                // Only the Refresh path set InProgress, so only that path clears it here.
                if (TryMatch)
                {
                    InProgress = false;
                    OnPropertyChanged("ShowWaiting");
                }

                OnPropertyChanged("ProfilesEnable");
            }
            else if (TryMatch)
            {
                InProgress = false;
                OnPropertyChanged("ShowWaiting");
            }
        }
        
        /// <summary>
        /// Returns true without loading if a profile is already selected. Otherwise it loads on the
        /// calling thread and returns false only when the manager throws. A true result can still
        /// leave CurrentProfile null when no Uid was stored.
        /// </summary>
        public bool GetCurrentProfile()
        {
            bool result = false;

            if (CurrentProfile != null)
            {
                return true;
            }

            try
            {
                Profiles = DataModemProfileManager.Profiles;
                LoadProfiles(false);
                result = true;
            }
            catch (DataModemException dataModemException)
            {
                LogService.Logger.Error("Problem during DataModemProfileManager get profiles", dataModemException);
            }
            catch (Exception exception)
            {
                LogService.Logger.Error("Exception during DataModemProfileManager get profiles", exception);
            }

            return result;
        }

        public bool Refresh()
        {
            bool result = false;

            // ShowWaiting is raised explicitly because InProgress has no notification of its own.
            InProgress = true;
            OnPropertyChanged("ShowWaiting");
            // CurrentProfile must be null before LoadProfiles runs, or its fallback selection is
            // skipped and a stale profile from the old list would remain.
            CurrentProfile = null;
            Profiles = null;
            CurrentProfile = null;
            OnPropertyChanged("Profiles");
            OnPropertyChanged("ProfilesEnable");

            Task worker = new Task("Load IPModem profiles");
            worker.AddOperation(new Operation(() =>
            {
                try
                {
                    // Assigned on the worker thread with no notification; LoadProfiles raises
                    // "Profiles" later on the dispatcher.
                    Profiles = DataModemProfileManager.Profiles;
                    result = true;
                }
                catch (DataModemException dataModemException)
                {
                    LogService.Logger.Error("Problem during DataModemProfileManager get profiles", dataModemException);

                    // After a failure Profiles stays null. The indicator is cleared here at once,
                    // and LoadProfiles clears it again when the task completes.
                    InProgress = false;
                    OnPropertyChanged("ShowWaiting");
                }
                catch (Exception exception)
                {
                    LogService.Logger.Error("Exception during DataModemProfileManager get profiles", exception);

                    InProgress = false;
                    OnPropertyChanged("ShowWaiting");
                }
            }));
            // Runs after the load operation. Dispatcher.Invoke moves LoadProfiles onto the
            // dispatcher thread, where the CurrentProfile setter updates the bound hint-box
            // models.
            worker.WhenComplete(new Operation(() =>
            {
                worker = null;

                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    LoadProfiles(true);
                }));

                CommandManager.InvalidateRequerySuggested();
            }));
            // On a task-level failure the dialog is left without a list and without a waiting
            // indicator, and the commands are requeried so they see InProgress false.
            worker.ExceptionDelegate = new TaskExceptionDelegate((ex) =>
            {
                worker = null;

                OnPropertyChanged("Profiles");
                OnPropertyChanged("ProfilesEnable");

                InProgress = false;
                OnPropertyChanged("ShowWaiting");

                CommandManager.InvalidateRequerySuggested();

                return false;
            });

            worker.RunOnThreadPool();

            // result is read as soon as the task is started, so it is true only if the load
            // operation has already set it by then.
            return result;
        }

        internal void SaveExecute()
        {
            if (CurrentProfile != null)
            {
                // The main view model's APN check can stop the save, just as it can stop OK.
                if (!MainViewModel.ValidateApn(CurrentDevice, CurrentProfile))
                {
                    return;
                }

                try
                {
                    // Typed values are written into the profile before saving. They are read back
                    // afterwards, so the boxes show what the profile holds after SaveProfile.
                    // Failures are only logged.
                    CurrentProfile.UserName = UserHintTextBoxModel.Text;
                    CurrentProfile.Password = PasswordHintPasswordBoxModel.Text;

                    DataModemProfileManager.SaveProfile(CurrentProfile);

                    UserHintTextBoxModel.Text = CurrentProfile.UserName;
                    PasswordHintPasswordBoxModel.Text = CurrentProfile.Password;
                }
                catch (DataModemException dataModemException)
                {
                    LogService.Logger.Error("Problem during DataModemProfileManager save profiles", dataModemException);
                }
                catch (Exception exception)
                {
                    LogService.Logger.Error("Exception during DataModemProfileManager save profiles", exception);
                }
            }
        }

        internal bool SaveCanExecute()
        {
            // Saving is offered while loading is idle and at least one of user name, password or
            // APN can be edited.
            if (!InProgress &&
                (UserHintTextBoxModel.EnableTextBox ||
                PasswordHintPasswordBoxModel.EnableTextBox ||
                EnableAPNTextBox))
            {
                return true;
            }
            return false;
        }

        internal void DeleteExecute()
        {
            // The confirmation is asked before the carrier check, and a carrier profile is then
            // silently not deleted; DeleteCanExecute normally keeps the command disabled for
            // carrier profiles.
            if (MessageBox.ShowMessage(
                ComponentResource.Language.IPModemMessageTitle,
                ComponentResource.Language.IPModemDeleteProfileHeader,
                ComponentResource.Language.IPModemDeleteProfileText,
                MessageBoxImage.Exclamation,
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (CurrentProfile != null && CurrentProfile.IsCarrierProfile == false)
                {
                    try
                    {
                        DataModemProfileManager.DeleteProfile(CurrentProfile);
                        // Reloads the list. If the deleted profile was the stored one,
                        // LoadProfiles falls back to the first profile.
                        Refresh();
                    }
                    catch (DataModemException dataModemException)
                    {
                        LogService.Logger.Error("Problem during DataModemProfileManager delete profiles", dataModemException);
                    }
                    catch (Exception exception)
                    {
                        LogService.Logger.Error("Exception during DataModemProfileManager delete profiles", exception);
                    }
                }
            }
        }

        internal bool DeleteCanExecute()
        {
            if (!InProgress)
            {
                if (Profiles != null && Profiles.Count > 0)
                {
                    if (CurrentProfile != null && !CurrentProfile.IsCarrierProfile)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive name comparison; an empty name returns false. For a non-empty name
        /// Profiles must be loaded, since enumerating null throws.
        /// </summary>
        public bool IsProfileExisted(string name)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(name))
            {
                foreach (IDataModemConnectionProfile profile in Profiles)
                {
                    if (!string.IsNullOrEmpty(profile.Name) && profile.Name == name)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        internal void AddExecute()
        {
            IPModemAddProfileViewModel addProfileViewModel = new IPModemAddProfileViewModel(this);

            // The add dialog is owned by this view, so this works only while ShowView has the
            // dialog open.
            if (addProfileViewModel.ShowView(_view))
            {
                try
                {
                    IDataModemConnectionProfile profile = DataModemProfileManager.AddProfile(
                        addProfileViewModel.ProfileName,
                        addProfileViewModel.ProfileUserName,
                        addProfileViewModel.ProfilePassword,
                        addProfileViewModel.ProfileAccessPoint,
                        addProfileViewModel.ProfileAdditionalCommands);

                    if (profile != null)
                    {
                        // Storing the new Uid before Refresh makes LoadProfiles select the new
                        // profile. The value persists only if the user later confirms with OK.
                        if (_currentProfileSetting != null)
                        {
                            _currentProfileSetting.SetValue<int>((int)profile.Uid);
                        }

                        Refresh();
                    }
                }
                catch (DataModemException dataModemException)
                {
                    LogService.Logger.Error("Problem during DataModemProfileManager add profiles", dataModemException);
                }
                catch (Exception exception)
                {
                    LogService.Logger.Error("Exception during DataModemProfileManager add profiles", exception);
                }
            }
        }

        internal bool CanExecute()
        {
            if (!InProgress &&
                CurrentProfile != null)
            {
                return true;
            }
            return false;
        }

        internal void OpenHelpLinkExecute()
        {
            if (!string.IsNullOrEmpty(ProfileCarrierHelpLink))
            {
                // Passes the carrier link to Process.Start, which opens it with the shell's
                // default handler.
                Process.Start(ProfileCarrierHelpLink);
            }
        }

        internal bool OpenHelpLinkCanExecute()
        {
            if (!InProgress &&
                !string.IsNullOrEmpty(ProfileCarrierHelpLink))
            {
                return true;
            }

            return false;
        }

        internal void OkExecute()
        {
            // With no profile selected, OK skips validation and configuration and just closes the
            // dialog.
            if (CurrentProfile != null)
            {
                if (!MainViewModel.ValidateApn(CurrentDevice, CurrentProfile))
                {
                    return;
                }

                if (_currentProfileSetting != null)
                {
                    _currentProfileSetting.SetValue<int>((int)CurrentProfile.Uid);
                }
                // Commit precedes SaveConfiguration, so the stored Uid and any other pending
                // setting changes are included in what is saved.
                _configurationManager.Commit();
                _configurationService.SaveConfiguration();
            }

            _view.DialogResult = true;
            _view.Close();
        }

        public bool ShowView(Window owner)
        {
            bool result = true;
            
            // Created before the view so that it exists when the view is built.
            KeepActiveView = new KeepActiveView(MainViewModel.KeepActiveViewModel);

            _view = new IPModemConnectionView(this);
            _view.Owner = owner;
            
            // Starts the background load before ShowDialog blocks; the waiting indicator is
            // already visible when the dialog appears.
            Refresh();
            
            _view.ShowDialog();

            // A false result rolls back uncommitted configuration, including a Uid stored by
            // AddExecute.
            if (_view.DialogResult == false)
            {
                _configurationManager.Rollback();
                result = false;
            }

            KeepActiveView = null;
            _view = null;

            return result;
        }
        #endregion
    }
}
