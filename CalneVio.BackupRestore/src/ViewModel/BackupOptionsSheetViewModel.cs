/*
 * Drives the backup options sheet. It holds the chosen backup type, file name, encryption flag and
 * validation state, and reads and writes them through the shared backup/restore configuration
 * object. Two value converters feed the sheet's labels and strip backup extensions from the file
 * names shown. The constructor wires the database list and location view models back to this class
 * through delegates, loads saved options, then applies the current policy and registers for later
 * policy changes. Choosing a backup type, changing the database selection or loading new databases
 * all end in UpdateSizeTimeEstimate, which refreshes the size and time text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.Presentation.Dialog;
using CalneVio.Common.Presentation.Service;
using CalneVio.Common.Ribbon;
using CalneVio.Common.Policy;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Resources;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Interfaces.Identity;
using CalneVio.Services.Device.ModelParam.Interfaces;
using CalneVio.Services.PolicyManager;
using CalneVio.Services.Logging.LogEvents;
using CalneVio.Common.Win32API;
using log4net;
using Microsoft.Practices.Composite.Presentation.Regions;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Picks the heading for the file section from a BackupOptionsState: the BackupFiles label in
    /// OPTIONS state and the BackupFileOptions label in any other state. A null input gives null,
    /// and a non-enum input fails the unboxing cast.
    /// </summary>
    public class FileSectionTextConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = null;

            if (o != null)
            {
                BackupOptionsState state = (BackupOptionsState)o;

                if (state == BackupOptionsState.OPTIONS)
                {
                    result = Language.BackupFiles;
                }
                else
                {
                    result = Language.BackupFileOptions;
                }
            }

            return result;
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a backup file name without its extension. A trailing ".ipd" or ".bbb" is removed only
    /// when the name is longer than four characters. So "daily.bbb" becomes "daily", while ".bbb"
    /// alone comes back unchanged, and so does "daily.BBB" because the match is case-sensitive.
    /// </summary>
    public class FileNameExtenstionConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = null;

            if (o != null)
            {                
                result = (string)(o);

                if (result.Length > 4 && (result.Substring(result.Length - 4, 4) == ".ipd"
                    || result.Substring(result.Length - 4, 4) == ".bbb"))
                {
                    return result.Substring(0, result.Length - 4);
                }                 
            }

            return result;
        }

        /// <summary>
        /// Passes the edited text back unchanged; the FileName setter is what re-appends ".bbb".
        /// </summary>
        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = null;

            if (o != null)
            {
                result = (string)(o);
            }

            return result;
        }
    }

    /// <summary>
    /// Options
    /// </summary>
    public class BackupOptionsSheetViewModel : ViewModelBase
    {        
        BackupRestoreModel _model = null;
        BackupRestoreConfiguration _backupRestoreConfig = null;

        /// <summary>
        /// Policy values for automatic backups, where null means the policy does not set the item.
        /// LoadOptions and SelectEnable only act on them in AUTOBACKUP state.
        /// </summary>
        bool? _autoBackupIncludeAll = null;
        bool? _autoBackupExcludeEmail = null;

        bool _isFileNameInvalid = false;

        string _fileName = null;
        bool _memoryWarning = false;
        string _sizeTimeEstimate = null;

        #region ICommand
        public CommandBase BackupFullCommand { get; private set; }
        public CommandBase BackupQuickCommand { get; private set; }
        public CommandBase BackupCustomCommand { get; private set; }
        #endregion

        public BackupOptionsSheetViewModel(BackupRestoreModel model)
        {            
            _model = model;
            _backupRestoreConfig = BackupRestoreApplication.BackupRestoreConfig;

            // State must be set, and the list view model created, before LoadOptions runs, because
            // LoadOptions and the BackupType setter both use BackupListViewModel.
            State = BackupOptionsState.OPTIONS;
            BackupListViewModel = new BackupListViewViewModel(model);
            // These delegates let the list view model report selection and database-list changes
            // back, so the stored content string and the size estimate stay current.
            BackupListViewModel.UpdateSelectedDatabasesDelegate = UpdateSelectedDatabases;
            BackupListViewModel.UpdateDatabasesDelegate = UpdateDatabases;
            // The location view model is given UpdateBackupFileName to call back into this class.
            BackupLocationViewModel = new BackupLocationViewModel(UpdateBackupFileName);

            BackupFullCommand = new CommandBase(p =>
                {
                    BackupFullExecute();
                }
            );
            BackupQuickCommand = new CommandBase(p =>
                {
                    BackupQuickExecute();
                }
            );
            BackupCustomCommand = new CommandBase(p =>
                {
                    BackupCustomExecute();
                }
            );

            // LoadOptions runs before ApplyPolicy, so the auto-backup policy fields are still null
            // here; State is OPTIONS at this point anyway.
            LoadOptions();

            // Later policy changes arrive through this global composite command and are reapplied
            // by PolicyChangedHandler.
            PolicyCommands.PolicyChangedCommand.RegisterCommand(new CommandBase(arg =>
            {
                PolicyChangedHandler(arg);
            }));
            // The checkbox starts enabled; ApplyPolicy disables it when the policy requires
            // encryption.
            EnableBackupEncryptionCheckbox = true;

            IPolicyManager policyManager = DesktopApplication.Resolver.Resolve<IPolicyManager>();

            IPolicySet policySet = policyManager.GetPolicySet();

            ApplyPolicy(policySet);          
        }

        /// <summary>
        /// Bound to the encryption checkbox's enabled state. ApplyPolicy and PolicyChangedHandler
        /// raise its change notification themselves.
        /// </summary>
        public bool EnableBackupEncryptionCheckbox { get; set; }

        /// <summary>
        /// Regenerates the file name from the model for the current backup folder; assigning
        /// through FileName adds ".bbb" if needed.
        /// </summary>
        private void UpdateBackupFileName()
        {
            FileName = _model.CreateBackupFileName(_model.BackupLocationViewModel.BackupFilePath);
        }

        /// <summary>
        /// Keeps Validate in step with the encryption setting using ValidateCache. Turning
        /// encryption off saves the current flags to the cache and keeps only FILENAME_NOT_EXISTED,
        /// so password flags no longer count. Turning it on restores the cached flags.
        /// </summary>
        private void SetEncryptionValidation(bool encryption)
        {
            if (encryption) //Need error message check
            {
                Validate = ValidateCache;
            }
            else //Don't need error message check
            {
                ValidateCache = Validate;
                Validate = Validate & BackupOptionsValidate.FILENAME_NOT_EXISTED;
            }

        }

        /// <summary>
        /// When the encryption item is present, forces the stored encryption flag to the policy
        /// value and sets the checkbox's enabled state from it. True gives a disabled checkbox with
        /// encryption on; false leaves the checkbox enabled with encryption off. It then raises the
        /// notifications the bindings and OK command depend on. The two auto-backup items are
        /// copied even when null, which clears earlier values.
        /// </summary>
        private void ApplyPolicy(IPolicySet policySet)
        {
            if (policySet != null)
            {
                Nullable<bool> encryption = policySet.GetBoolValue(PolicyItem.DEVICE_AUTO_BACKUP_ENCRYPTION);
                if (encryption != null)
                {
                    EnableBackupEncryptionCheckbox = !(encryption.Value);
                    _backupRestoreConfig.Encryption = (bool)encryption;
                    SetEncryptionValidation((bool)encryption);

                    OnPropertyChanged("Encryption");
                    OnPropertyChanged("ErrorString");
                    OnPropertyChanged("EnableBackupEncryptionCheckbox");
                    CommandManager.InvalidateRequerySuggested();
                }
                _autoBackupIncludeAll = policySet.GetBoolValue(PolicyItem.DEVICE_AUTO_BACKUP_INCLUDE_ALL_DATA);
                _autoBackupExcludeEmail = policySet.GetBoolValue(PolicyItem.DEVICE_AUTO_BACKUP_EXCLUDE_EMAIL_DATA);
            }
        }

        /// <summary>
        /// Re-enables the checkbox first, so a policy that no longer sets encryption does not leave
        /// it locked. Only an argument whose exact runtime type is PolicySet is applied.
        /// </summary>
        private void PolicyChangedHandler(object arg)
        {
            EnableBackupEncryptionCheckbox = true;
            OnPropertyChanged("EnableBackupEncryptionCheckbox");
            if (arg != null && arg.GetType() == typeof(PolicySet))
            {
                PolicySet policySet = arg as PolicySet;
                ApplyPolicy(policySet);
            }
        }

        /// <summary>
        /// Stores the selection as one string joined with ";", the separator LoadOptions splits on.
        /// For example {"A", "B"} becomes "A;B" in set enumeration order, and an empty set gives an
        /// empty string.
        /// </summary>
        private void UpdateSelectedDatabases(HashSet<string> selectedSet)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string str in selectedSet)
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(str);
            }

            _backupRestoreConfig.Content = sb.ToString();

            UpdateSizeTimeEstimate();
        }

        #region properties
        /// <summary>
        /// Plain auto-property with no change notification; SetState changes it and refreshes the
        /// dependent visibilities.
        /// </summary>
        public BackupOptionsState State
        {
            get;
            set;
        }
        
        public BackupListViewViewModel BackupListViewModel { get; set; }

        public System.Windows.Controls.UserControl BackupListView { get; set; }

        public BackupLocationViewModel BackupLocationViewModel { get; set; }

        public System.Windows.Controls.UserControl BackupLocationView { get; set; }

        public bool IsFileNameInvalid
        {
            get { return _isFileNameInvalid; }
            set
            {               
                _isFileNameInvalid = value;
                OnPropertyChanged("IsFileNameInvalid");
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;                
            }

            // Stores the name and appends ".bbb" unless the last four characters already match it
            // ignoring case, or IsFileNameInvalid is set. For example "MyBackup" becomes
            // "MyBackup.bbb", "abc" (four characters or fewer) becomes "abc.bbb", and "x.BBB"
            // stays as it is.
            set
            {
                _fileName = value;
                string extension = ".bbb";
                bool fileExtensionChanged = false;
                if (_fileName.Length > 4)
                {
                    string extensionStr = _fileName.Substring(_fileName.Length - 4, 4);
                    if (!extensionStr.ToLower().Equals(extension))
                    {
                        fileExtensionChanged = true;
                    }
                }
                else
                {
                    fileExtensionChanged = true;
                }

                if (fileExtensionChanged && !IsFileNameInvalid)
                {
                    _fileName += extension;
                }                

                OnPropertyChanged("FileName");
                // Asks WPF to re-evaluate command availability, such as the OK button's check, now
                // that the name has changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        
        public BackupOptionsType BackupType
        {
            get
            {
                return _backupRestoreConfig.Type;
            }

            // Writes the type to the configuration and puts the database list into custom mode
            // only for Custom. Once databases are loaded, it enables every database for editing
            // only in Custom and disables them otherwise. The notifications refresh ShowContent
            // and the three type flags.
            set
            {
                _backupRestoreConfig.Type = value;
                if (value == BackupOptionsType.Custom)
                {
                    BackupListViewModel.Custom = true;
                }
                else
                {
                    BackupListViewModel.Custom = false;
                }

                if (BackupListViewModel.DeviceDatabases != null)
                {
                    if (value == BackupOptionsType.Custom)
                    {
                        BackupListViewModel.DeviceDatabases.SetEnableAll(true, Operation.BACKUP);
                    }
                    else
                    {
                        BackupListViewModel.DeviceDatabases.SetEnableAll(false, Operation.BACKUP);
                    }
                }

                OnPropertyChanged("ShowContent");

                OnPropertyChanged("BackupFull");
                OnPropertyChanged("BackupQuick");
                OnPropertyChanged("BackupCustom");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// BackupFull, BackupQuick and BackupCustom are read-only projections of BackupType. Their
        /// setters ignore input; changes go through the three commands instead.
        /// </summary>
        public bool BackupFull
        {
            get
            {
                return (BackupType == BackupOptionsType.Full);
            }

            set
            {

            }
        }

        public bool BackupQuick
        {
            get
            {
                return (BackupType == BackupOptionsType.Quick);
            }

            set
            {

            }
        }

        public bool BackupCustom
        {
            get
            {                
                return (BackupType == BackupOptionsType.Custom);
            }

            set
            {

            }
        }

        /// <summary>
        /// Selection is locked only in AUTOBACKUP state when the policy sets either auto-backup
        /// item.
        /// </summary>
        public bool SelectEnable
        {
            get
            {
                return (State != BackupOptionsState.AUTOBACKUP || (!_autoBackupIncludeAll.HasValue && !_autoBackupExcludeEmail.HasValue));
            }
        }

        /// <summary>
        /// Reports false whenever the device has no internal SD card, whatever the stored setting.
        /// </summary>
        public bool Memory
        {
            get
            {
                if (!_model.HasInternalSDCard) return false;

                return _backupRestoreConfig.InternalMemory;
            }

            set
            {               
                _backupRestoreConfig.InternalMemory = value;
            }            
        }

        /// <summary>
        /// The quick backup option is hidden on devices that report size and transfer estimates;
        /// ShowSizeTimeEstimate is its reverse.
        /// </summary>
        public Visibility ShowQuickBackup
        {
            get
            {
                return DeviceSupportsSizeAndTransferEstimates ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ShowMemory
        {
            get
            {
                return _model.HasInternalSDCard ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool MemoryWarning
        {
            get
            {
                return _memoryWarning;
            }

            set
            {                
                _memoryWarning = value;
                OnPropertyChanged("MemoryWarning");
            }
        }

        /// <summary>
        /// The memory option is disabled while the memory warning is set. ShowView sets the warning
        /// for USB connections to devices with an internal SD card.
        /// </summary>
        public bool EnableMemory
        {
            get
            {
                return !MemoryWarning;
            }
        }

        public bool Encryption
        {
            get
            {                
                return _backupRestoreConfig.Encryption;
            }
            // Besides storing the flag, updates Validate through SetEncryptionValidation and
            // refreshes ErrorString and command availability, so OK reflects the password rules.
            set
            {                
                _backupRestoreConfig.Encryption = value;

                SetEncryptionValidation(value);

                OnPropertyChanged("Encryption");
                OnPropertyChanged("ErrorString");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The database list area shows for Custom backups, and always on estimate-capable devices.
        /// IsCustomListVisible relies on this.
        /// </summary>
        public Visibility ShowContent
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;
                if (BackupOptionsType.Custom == BackupType || DeviceSupportsSizeAndTransferEstimates)
                {
                    visibility = Visibility.Visible;
                }
                return visibility;
            }
        }

        /// <summary>
        /// Skip flags are inverses of the stored show-when settings: SkipManual true means
        /// ShowWhenManual false, and SkipAuto likewise for ShowWhenAuto.
        /// </summary>
        public bool SkipManual
        {
            get
            {                
                return !_backupRestoreConfig.ShowWhenManual;
            }
            set
            {               
                _backupRestoreConfig.ShowWhenManual = !value;
            }
        }

        public bool SkipAuto
        {
            get
            {
                return !_backupRestoreConfig.ShowWhenAuto;
            }
            set
            {
                _backupRestoreConfig.ShowWhenAuto = !value;
            }
        }

        /// <summary>
        /// Holds the validation flags set aside while encryption is off; see
        /// SetEncryptionValidation.
        /// </summary>
        public BackupOptionsValidate ValidateCache
        {
            get;
            set;
        }

        public BackupOptionsValidate Validate
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the message from the Validate flags in a fixed order: missing file name, invalid
        /// file name, then one password message only while encryption is on. A mismatch takes
        /// precedence over a missing password. For example, FILENAME_INVALID plus NO_PASSWORD with
        /// encryption on yields the file name error, a space, then the missing-password text; no
        /// flags gives an empty string.
        /// </summary>
        public string ErrorString
        {
            get
            {               
                StringBuilder result = new StringBuilder("");
                
                if ((Validate & BackupOptionsValidate.FILENAME_NOT_EXISTED) > 0)
                {
                    result.Append(Language.BackupFilenameError);
                    result.Append(" ");
                }

                if ((Validate & BackupOptionsValidate.FILENAME_INVALID) > 0)
                {
                    result.Append(Language.FileNameError);
                    result.Append(" ");
                }

                if (Encryption)
                {
                    if ((Validate & BackupOptionsValidate.PASSWORD_NOT_MATCH) > 0)
                    {
                        result.Append(Language.BackupEncryptionPasswordNotMatch);
                    }
                    else if ((Validate & BackupOptionsValidate.NO_PASSWORD) > 0)
                    {
                        result.Append(Language.BackupEncryptionPasswordNotExit);
                    }
                }                

                return result.ToString();
            }
        }

        /// <summary>
        /// General options appear only in OPTIONS state, and file options only in BACKUP or
        /// AUTOBACKUP.
        /// </summary>
        public Visibility ShowGeneral
        {
            get
            {
                if (State != BackupOptionsState.OPTIONS)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;                
            }
        }

        public Visibility ShowFileOptions
        {
            get
            {
                if (State != BackupOptionsState.BACKUP && State != BackupOptionsState.AUTOBACKUP)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ShowSizeTimeEstimate
        {
            get
            {
                return DeviceSupportsSizeAndTransferEstimates ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string SizeTimeEstimate
        {
            get
            {
                return _sizeTimeEstimate;
            }

            set
            {
                _sizeTimeEstimate = value;
                OnPropertyChanged("SizeTimeEstimate");                
            }
        }
        #endregion
        /// <summary>
        /// Lets code that changes Validate from outside refresh the error text and the OK button's
        /// availability.
        /// </summary>
        public void UpdateErrorMessage()
        {                               
            OnPropertyChanged("ErrorString");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Reloads the sheet from the configuration. Without a current device it returns before
        /// touching anything, leaving the previous selection and file name in place.
        /// </summary>
        public void LoadOptions()
        {
            if (_model.CurrentDevice == null) return;

            // The selected set is reused and cleared when it exists, rather than replaced.
            if (BackupListViewModel.SelectedSet == null)
            {
                BackupListViewModel.SelectedSet = new HashSet<string>();
            }
            else
            {
                BackupListViewModel.SelectedSet.Clear();
            }

            // Rebuilds the selection from the ";"-joined content string that
            // UpdateSelectedDatabases writes.
            if (!string.IsNullOrEmpty(_backupRestoreConfig.Content))
            {
                string[] tokenList = _backupRestoreConfig.Content.Split(';');                
                foreach (string token in tokenList)
                {
                    BackupListViewModel.SelectedSet.Add(token);
                }
            }

            // Reassigning the stored type runs the BackupType setter, so the list's custom mode
            // and enabled state match it.
            BackupType = _backupRestoreConfig.Type;
            
            FileName = _model.CreateBackupFileName(_model.BackupLocationViewModel.BackupFilePath);

            // Validation restarts with no password entered, and the cache matches, so toggling
            // encryption off and on returns to this state.
            Validate = BackupOptionsValidate.NO_PASSWORD;
            ValidateCache = Validate;

            BackupListViewModel.IsSelectedAll = false;

            // Policy overrides the saved type for automatic backups. Include-all true picks Full
            // and false picks Quick; then exclude-email true picks Quick and false picks Full. The
            // second check runs last, so with include-all true and exclude-email true the result
            // is Quick.
            if (State == BackupOptionsState.AUTOBACKUP)
            {
                if (_autoBackupIncludeAll.HasValue)
                {
                    if (_autoBackupIncludeAll.Value)
                    {
                        BackupFullExecute();
                    }
                    else
                    {
                        BackupQuickExecute();
                    }
                }
                if (_autoBackupExcludeEmail.HasValue)
                {
                    if (_autoBackupExcludeEmail.Value)
                    {
                        BackupQuickExecute();
                    }
                    else
                    {
                        BackupFullExecute();
                    }
                }
            }

            UpdateSizeTimeEstimate();
        }

        /// <summary>
        /// Loads databases from a given device and token only when both are supplied. Otherwise the
        /// list view model's parameterless load is used, as BackupCustomExecute does.
        /// </summary>
        public void LoadDeviceDatabases(IDevice device, object token)
        {
            if (device != null && token != null)
            {
                BackupListViewModel.LoadDeviceDatabases(device, token);
            }
            else
            {
                BackupListViewModel.LoadDeviceDatabases();
            }
        }

        public void SaveSettings()
        {
            _backupRestoreConfig.SaveSettings();
        }

        public void RevertSettings()
        {
            _backupRestoreConfig.RevertSettings();
        }
        
        /// <summary>
        /// 获得备份文件的全路径
        /// </summary>
        /// <returns></returns>
        public string GetBackupFileName()
        {
            // Returns null if either the folder or the name is empty. Otherwise joins them with a
            // backslash unless the folder already ends in one, and appends ".bbb" by the same rule
            // as the FileName setter, writing it back to FileName too. For example, folder
            // "C:\Backups" and name "daily" give "C:\Backups\daily.bbb".
            if (String.IsNullOrEmpty(_model.BackupLocationViewModel.BackupFilePath) || 
                String.IsNullOrEmpty(FileName))
            {
                return null;
            }
            string path = _model.BackupLocationViewModel.BackupFilePath;
            StringBuilder sb =
                    new StringBuilder(_model.BackupLocationViewModel.BackupFilePath);
            if (!path[path.Length - 1].Equals('\\'))
            {
                sb.Append(@"\");
            }
            sb.Append(FileName);
            string extension = ".bbb";
            bool fileExtensionChanged = false;
            if (FileName.Length > 4)
            {
                string extensionStr = FileName.Substring(FileName.Length - 4, 4);
                if (!extensionStr.ToLower().Equals(extension))
                {
                    fileExtensionChanged = true;
                }
            }
            else
            {
                fileExtensionChanged = true;
            }
            if (fileExtensionChanged)
            {
                sb.Append(extension);
                // The setter then sees the ".bbb" ending and adds nothing more.
                FileName += extension;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Changes the sheet mode and refreshes the visibility properties that depend on State;
        /// assigning State directly would not notify bindings.
        /// </summary>
        public void SetState(BackupOptionsState state)
        {
            State = state;

            OnPropertyChanged("ShowContent");
            OnPropertyChanged("ShowGeneral");
            OnPropertyChanged("ShowFileOptions");
        }

        public DateTime? GetBackupLastTime()
        {
            return _backupRestoreConfig.LastBackupTime;
        }

        /// <summary>
        /// Returns the configuration's result from saving the time.
        /// </summary>
        public bool SaveBackupLastTime(DateTime time)
        {
            _backupRestoreConfig.LastBackupTime = time;
            return _backupRestoreConfig.SaveBackupLastTime();
        }

        /// <summary>
        /// Each operation has its own auto-close flag; any other operation reads as false.
        /// </summary>
        public bool GetAutoClose(Operation operation)
        {
            if (operation == Operation.BACKUP)
            {
                return _backupRestoreConfig.AutoCloseBackup;
            }
            else if (operation == Operation.RESTORE)
            {
                return _backupRestoreConfig.AutoCloseRestore;
            }
            else if (operation == Operation.CLEAR)
            {
                return _backupRestoreConfig.AutoCloseClear;
            }

            return false;
        }

        /// <summary>
        /// An unmatched operation changes no flag but still triggers the save.
        /// </summary>
        public bool SaveAutoClose(bool autoClose, Operation operation)
        {
            if (operation == Operation.BACKUP)
            {
                _backupRestoreConfig.AutoCloseBackup = autoClose;
            }
            else if (operation == Operation.RESTORE)
            {
                _backupRestoreConfig.AutoCloseRestore = autoClose;
            }
            else if (operation == Operation.CLEAR)
            {
                _backupRestoreConfig.AutoCloseClear = autoClose;
            }

            return _backupRestoreConfig.SaveAutoClose();
        }

        public bool GetNoWarningForMemory()
        {
            return _backupRestoreConfig.NoInternalMemoryBluetoothWarning;
        }

        public bool SaveNoWarningForMemory()
        {
            return _backupRestoreConfig.SaveNoWarningForMemory();
        }

        /// <summary>
        /// Reassigning Custom when it is already current reruns the BackupType setter, so newly
        /// loaded databases are all enabled for selection. For Full and Quick the setter is not
        /// rerun here.
        /// </summary>
        private void UpdateDatabases()
        {
            if (BackupType == BackupOptionsType.Custom)
            {
                BackupType = BackupOptionsType.Custom;
            }
            UpdateSizeTimeEstimate();
        }

        #region commands
        private bool IsCustomListVisible
        {
            get
            {
                return ShowContent == Visibility.Visible;
            }
        }

        /// <summary>
        /// False when no device is connected, so the estimate code can read CurrentDevice only
        /// after this passes.
        /// </summary>
        private bool DeviceSupportsSizeAndTransferEstimates
        {
            get
            {
                return ((_model.CurrentDevice != null) && (_model.CurrentDevice.Capabilities.BackupTransferSizeEstimatesSupported));
            }
        }

        /// <summary>
        /// Builds the estimate text, or an empty string when the device lacks support, the
        /// selection totals zero bytes, or no positive transfer rate is reported. The time is the
        /// size in kilobytes divided by the rate, plus a fixed 15 seconds. For example, 2,048,000
        /// bytes is 2000 KB, and at a rate of 100 that gives 20 + 15 = 35 seconds.
        /// </summary>
        private void UpdateSizeTimeEstimate()
        {                        
            string updatedSizeTimeEstimate = String.Empty;
            UInt64 backupSizeBytes = 0;
            if (DeviceSupportsSizeAndTransferEstimates)
            {
                // Full backups pass true and other types pass false to the list view model's size
                // total.
                backupSizeBytes = BackupListViewModel.GetSelectedDatabaseSizeTotal(BackupType == BackupOptionsType.Full ? true : false);
            }

            if (backupSizeBytes > 0)
            {
                UInt32 backupTransferRate = 0;
                // Reached only when estimates are supported, so CurrentDevice is non-null here.
                ITransferRateEstimates transferRateEstimates = _model.CurrentDevice.Capabilities.TransferRateEstimates;
                if (transferRateEstimates != null)
                {
                    backupTransferRate = transferRateEstimates.DatabaseBackupTransferRate;
                }
                if (backupTransferRate > 0)
                {
                    double sizeKilobytes = ((double)backupSizeBytes) / 1024.0;
                    double backupTimeSeconds = (sizeKilobytes / backupTransferRate) + 15;
                    updatedSizeTimeEstimate = string.Format(Language.BackupTimeSpaceEstimate, FileSizeFormatter.ToFileSize(backupSizeBytes), Time.FormatDuration(backupTimeSeconds));
                }
            }
            SizeTimeEstimate = updatedSizeTimeEstimate;
        }

        /// <summary>
        /// Each type command sets the type and then refreshes the estimate, because the total
        /// depends on the type.
        /// </summary>
        internal void BackupFullExecute()
        {
            BackupType = BackupOptionsType.Full;
            UpdateSizeTimeEstimate();
        }

        internal void BackupQuickExecute()
        {
            BackupType = BackupOptionsType.Quick;
            UpdateSizeTimeEstimate();
        }

        internal void BackupCustomExecute()
        {
            // Only load the device databases when going to show them the first time
            if (!IsCustomListVisible)
            {
                LoadDeviceDatabases(null, null);
            }
            // Setting Custom after loading makes the setter enable all newly loaded databases.
            BackupType = BackupOptionsType.Custom;
            UpdateSizeTimeEstimate();
        }
        #endregion
    }
}
