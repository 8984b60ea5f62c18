/*
 * Backs the dialog for clearing device content, where the user picks a full or custom clear, an
 * optional backup beforehand, its file name and an optional encryption password. A
 * BackupListViewViewModel lists the device databases; its two delegates call back here so that a
 * changed checkbox re-runs the clear-type logic and refreshes command state. Validate holds flag
 * bits for the file name and password, and Encryption caches or restores them, so turning
 * encryption off drops the password errors without losing them. ShowView prepares the list, sets
 * the backup and memory flags and blocks in a modal dialog; the Clear command reads the password
 * and closes it with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security;
using System.Text;
using Microsoft.Practices.Unity;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Front Logic for Clear View
    /// </summary>
    public class ClearContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Exists only while ShowView's dialog is open. ClearContentExecute reads the password box
        /// through it and closes it.
        /// </summary>
        private ClearContentView _view;
        private BackupRestoreModel _model;
        /// <summary>
        /// Read-only once assigned; see the setter.
        /// </summary>
        private SecureString _encryptionPassword;
        private ClearContentType _clearContentType;
        private string _fileName;
        /// <summary>
        /// Changing it notifies the encryption section, error line and red-star bindings, which all
        /// depend on Backup together with Encryption.
        /// </summary>
        private bool _backup;
        /// <summary>
        /// Together with Validate and ValidateCache this decides whether password errors count.
        /// </summary>
        private bool _encryption;

        /// <summary>
        /// Command for Clear Button Click
        /// </summary>
        public CommandBase ClearCommand { get; private set; }
        public CommandBase ClearFullCommand { get; private set; }
        public CommandBase ClearCustomCommand { get; private set; }

        public ClearContentViewModel(BackupRestoreModel model)
        {
            _model = model;
            // The list reports checkbox changes through UpdateDatabases and asks for a command
            // refresh through UpdateView.
            BackupListViewModel = new BackupListViewViewModel(model);
            BackupListViewModel.UpdateDatabasesDelegate = UpdateDatabases;
            BackupListViewModel.UpdateViewDelegate = UpdateView;
            // Goes through the FileName setter, so the suggested name gets the ".bbb" suffix there
            // unless it already ends in it.
            FileName = _model.CreateBackupFileName(model.BackupLocationViewModel.BackupFilePath);

            // The password starts out missing. The cache holds the same value, so switching
            // encryption on restores this error.
            Validate = BackupOptionsValidate.NO_PASSWORD;
            ValidateCache = Validate;

            // The setter runs here, so the list starts in non-custom mode.
            ClearContentType = ClearContentType.FULL;
            ClearCommand = new CommandBase(p => ClearContentExecute(),
                p => ClearContentCanExecute());

            ClearFullCommand = new CommandBase(p => ClearFullExecute());

            ClearCustomCommand = new CommandBase(p => ClearCustomExecute());
        }
        private void UpdateView()
        {
            // Makes WPF re-query every command's CanExecute, for example to enable Clear when the
            // database list finishes loading.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only show options for Backup and Restore if device have support
        /// </summary>
        public Visibility ShowOptions
        {
            get
            {
                // With no current device the options are shown.
                if (_model.CurrentDevice == null || _model.CurrentDevice.Capabilities.BackupDatabaseBackupSupported == true)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public BackupListViewViewModel BackupListViewModel { get; set; }

        public UserControl BackupListView { get; set; }

        public SecureString EncryptionPassword
        {
            get
            {
                return _encryptionPassword;
            }
            set
            {
                _encryptionPassword = value;
                // MakeReadOnly freezes the SecureString passed in, so later code can't change the
                // password; the caller's instance is frozen too.
                _encryptionPassword.MakeReadOnly();
            }
        }

        public ClearContentType ClearContentType
        {
            get
            {
                return _clearContentType;
            }
            set
            {
                // The custom flag tells the list to let the user choose databases.
                _clearContentType = value;
                if (_clearContentType == ClearContentType.CUSTOM)
                {
                    BackupListViewModel.Custom = true;
                }
                else
                {
                    BackupListViewModel.Custom = false;
                }

                // The databases may not be loaded yet. Until then only the Custom flag is set, and
                // UpdateDatabases applies the enabling later.
                if (BackupListViewModel.DeviceDatabases != null)
                {
                    if (_clearContentType == ClearContentType.CUSTOM)
                    {
                        BackupListViewModel.DeviceDatabases.SetEnableAll(true, Operation.CLEAR);
                    }
                    else
                    {
                        BackupListViewModel.DeviceDatabases.SetEnableAll(false, Operation.CLEAR);
                    }
                }

                // The radio-button properties are announced here because their own setters raise
                // nothing.
                OnPropertyChanged("ClearFull");
                OnPropertyChanged("ClearCustom");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool ClearFull
        {
            get
            {
                return _clearContentType == ClearContentType.FULL;
            }
            set
            {
                // The setters write the field directly, skipping the list updates in
                // ClearContentType; the commands below go through ClearContentType instead.
                _clearContentType = ClearContentType.FULL;
            }
        }

        public bool ClearCustom
        {
            get
            {
                return _clearContentType == ClearContentType.CUSTOM;
            }
            set
            {
                _clearContentType = ClearContentType.CUSTOM;
            }
        }

        public bool IsFileNameMissing { get; set; }

        /// <summary>
        /// File Name of backup file
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;

                // A ".bbb" suffix is appended unless the last four characters already match it
                // case-insensitively. For example, "data" (length 4) becomes "data.bbb" and
                // "Backup.BBB" stays as it is. No suffix is added while IsFileNameMissing is set.
                string suffix = ".bbb";
                bool isOk = false;
                if (_fileName.Length > 4)
                {
                    string temp = _fileName.Substring(_fileName.Length - 4, 4);
                    if (!temp.ToLower().Equals(suffix))
                        isOk = true;
                }
                else
                    isOk = true;

                if (isOk && !IsFileNameMissing)
                {
                    _fileName += suffix;
                }

                OnPropertyChanged("FileName");
                OnPropertyChanged("ShowFileRedStar");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Flag for get and set check box Memory
        /// </summary>
        public bool Memory { get; set; }

        /// <summary>
        /// Show control for Memory card if it's have two memory
        /// </summary>
        public Visibility ShowMemory
        {
            get
            {
                // Only devices with an internal SD card get the memory choice.
                if (_model.HasInternalSDCard == false)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public bool MemoryWarning { get; set; }

        public Visibility ShowMemoryWarning
        {
            get
            {
                if (MemoryWarning == false)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Disable Memory check box if show user warning over lan cable
        /// </summary>
        public bool EnableMemory
        {
            get
            {
                // The Memory checkbox is disabled while the warning shows.
                return (!MemoryWarning);
            }
        }

        /// <summary>
        /// Backup Flag
        /// </summary>
        public bool Backup
        {
            get
            {
                return _backup;
            }
            set
            {
                _backup = value;
                OnPropertyChanged("Backup");
                OnPropertyChanged("EncryptionSection");
                OnPropertyChanged("ShowErrorMessage");
                OnPropertyChanged("ShowRedStar");
            }
        }

        /// <summary>
        /// Enable or disable Encryption options
        /// </summary>
        public bool Encryption
        {
            get
            {
                return _encryption;
            }
            set
            {
                _encryption = value;
                if (_encryption)
                {
                    // Turning encryption on brings back the flags saved when it was last turned
                    // off, including password errors.
                    Validate = ValidateCache;
                }
                else
                {
                    // Before the password flags are dropped, all flags are saved so they can be
                    // restored later.
                    ValidateCache = Validate;
                    // The bitwise AND keeps only the filename bit; for example, a filename error
                    // plus a password mismatch leaves just the filename error, and no errors leave
                    // zero.
                    Validate = Validate & BackupOptionsValidate.FILENAME_NOT_EXISTED;
                }

                OnPropertyChanged("Encryption");
                OnPropertyChanged("ErrorString");
                OnPropertyChanged("ShowRedStar");
                OnPropertyChanged("EncryptionSection");
                OnPropertyChanged("ShowErrorMessage");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// True if show encryption options
        /// </summary>
        public bool EncryptionSection
        {
            get
            {
                // Encryption options appear only when a backup is also requested.
                return Backup && Encryption;
            }
        }

        /// <summary>
        /// True if show error line of page
        /// </summary>
        public Visibility ShowErrorMessage
        {
            get
            {
                if (Backup == false || Encryption == false)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Validate password cache
        /// </summary>
        public BackupOptionsValidate ValidateCache { get; set; }

        public BackupOptionsValidate Validate { get; set; }

        /// <summary>
        /// text of error message line
        /// </summary>
        public string ErrorString
        {
            get
            {
                StringBuilder str = new StringBuilder("");
                // The filename error shows regardless of encryption. The password texts follow
                // only when encryption is on, and a mismatch takes precedence over a missing
                // password.
                if ((Validate & BackupOptionsValidate.FILENAME_NOT_EXISTED) > 0)
                {
                    str.Append(Language.BackupFilenameError);
                    str.Append(" ");
                }

                if (Encryption)
                {
                    if ((Validate & BackupOptionsValidate.PASSWORD_NO_MATCH) > 0)
                    {
                        str.Append(Language.BackupEncryptionPasswordNotMatch);
                    }
                    else if ((Validate & BackupOptionsValidate.NO_PASSWORD) > 0)
                    {
                        str.Append(Language.BackupEncryptionPasswordNotExit);
                    }
                }

                return str.ToString();
            }
        }

        public Visibility ShowRedStar
        {
            get
            {
                if (Backup == false || Encryption == false)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ShowFileRedStar
        {
            get
            {
                if (IsFileNameMissing)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        public void FilenameError()
        {
            OnPropertyChanged("ShowFileRedStar");
            OnPropertyChanged("ErrorString");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Call to update Error Message string
        /// </summary>
        public void UpdateErrorMessage()
        {
            OnPropertyChanged("ErrorString");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Handle Start Button event
        /// </summary>
        private void ClearContentExecute()
        {
            if (Backup == true && Encryption == true)
            {
                // The password is taken only when backup and encryption are both on, so
                // EncryptionPassword stays as it was otherwise.
                EncryptionPassword = _view.password.SecurePassword;                
            }

            // A true DialogResult makes ShowView return true.
            _view.DialogResult = true;
            _view.Close();
        }

        /// <summary>
        /// Validate Encryption options
        /// </summary>
        /// <returns></returns>
        internal bool ClearContentCanExecute()
        {
            // For tablets, Clear is always allowed, even while databases load or the password is
            // invalid.
            if (_model.CurrentDevice != null && _model.CurrentDevice.DeviceClass == DeviceClassType.Tablet)
            {
                return true;
            }

            // While the list is still loading, Clear stays disabled; UpdateView re-queries it
            // later.
            if (BackupListViewModel.LoadingContent)
            {
                return false;
            }

            // With encryption off, the remaining flags don't block Clear; with it on, only
            // NO_ERROR allows it.
            if (Encryption == false || Validate == BackupOptionsValidate.NO_ERROR)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal void ClearFullExecute()
        {
            // Goes through the ClearContentType setter so the list mode, the radio buttons and the
            // commands all update together.
            ClearContentType = ClearContentType.FULL;
        }

        internal void ClearCustomExecute()
        {
            ClearContentType = ClearContentType.CUSTOM;
        }

        /// <summary>
        /// Show this view
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool ShowView(Window owner)
        {
            bool result = true;
            // The view is created before the list and the password focus, because both steps below
            // go through it.
            _view = new ClearContentView(this);
            _view.Owner = owner;

            // The list view must exist before LoadDeviceDatabases fills its model.
            BackupListView = new BackupListViewView(BackupListViewModel);
            BackupListViewModel.LoadDeviceDatabases();

            //set focus on password box control
            if (Encryption)
            {
                _view.password.Focus();
            }

            //if Device Connect by LAN, if it's have 2 memory card we much ask user
            //use internal or external    
            Backup = true;

            // Over USB with an internal SD card, the memory warning is set, which disables the
            // Memory checkbox via EnableMemory.
            if (_model.CurrentDevice.DefaultTransport == TransportType.USB
                && _model.HasInternalSDCard == true)
            {
                MemoryWarning = true;
            }

            // Blocks until the dialog closes; only an explicit false result makes this method
            // return false.
            _view.ShowDialog();

            //check in case no & x is pressed
            if (_view.DialogResult.HasValue && _view.DialogResult.Value == false)
            {
                result = false;
            }

            // Both views are released after the dialog, so the next ShowView builds fresh ones.
            BackupListView = null;
            _view = null;

            return result;
        }

        /// <summary>
        /// Update database list by checkbox flag
        /// </summary>
        void UpdateDatabases()
        {
            if (ClearContentType == ClearContentType.CUSTOM)
            {
                // Assigning the same value runs the setter again, which re-enables every database
                // for CLEAR after the list has changed.
                ClearContentType = ClearContentType.CUSTOM;
            }
        }

        public string GetBackupFileName()
        {
            //check to avoid null exception
            if (String.IsNullOrEmpty(_model.BackupLocationViewModel.BackupFilePath)
                || String.IsNullOrEmpty(this.FileName))
            {
                // Returns null when either the folder or the name is empty.
                return null;
            }

            string location = _model.BackupLocationViewModel.BackupFilePath;
            StringBuilder tempStr = new StringBuilder(location);
            // A backslash is added only when the folder does not already end in one; for example,
            // "D:\Backups" plus "dev.bbb" gives "D:\Backups\dev.bbb".
            if (!location[location.Length - 1].Equals('\\'))
            {
                tempStr.Append("\\");
            }

            tempStr.Append(this.FileName);

            //recheck if user filename not have ".bbb" => append fie name
            string suffix = ".bbb";
            bool isOk = false;
            if (this.FileName.Length > 4)
            {
                string temp = this.FileName.Substring(this.FileName.Length - 4, 4);
                if (!temp.ToLower().Equals(suffix))
                    isOk = true;
            }
            else
                isOk = true;

            // When the suffix is added to the path here, it is also written back to FileName. That
            // setter then sees ".bbb" and adds nothing more.
            if (isOk)
            {
                tempStr.Append(suffix);
                //If user filename not have ".bbb" => append filename
                this.FileName += suffix;
            }

            // The result is the folder, a single separator and a name that ends in ".bbb".
            return tempStr.ToString();
        }
    }
}
