/*
 * Runs the modal backup options dialog around a BackupOptionsSheetViewModel, which holds the
 * actual settings; most members here forward to it. ShowView builds fresh views for each showing
 * and waits for the dialog. It then saves or reverts the configuration and location depending on
 * the result and the current state, and drops the views. OkCanExecute gates the OK button on the
 * sheet's file name, selection and password validation. The file also holds a native SecureString
 * comparison, a multi-value converter that yields null, and a byte-size formatter built on a shell
 * function.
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
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Resources;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Interfaces.Identity;
using CalneVio.Services.Device.ModelParam.Interfaces;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Options
    /// </summary>
    public class BackupOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// _state mirrors the sheet's State; SetState keeps both in step.
        /// </summary>
        BackupOptionsView _view = null;
        BackupRestoreModel _model = null;
        BackupOptionsState _state;

        public BackupOptionsSheetViewModel SheetViewModel = null;

        #region PasswordBox remedy
        /// <summary>
        /// Native wide-string comparison that returns zero when the two strings are equal.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "lstrcmpW")]
        public static extern int lstrcmp(IntPtr p1, IntPtr p2);
        
        /// <summary>
        /// Compares two secure strings by copying each into an unmanaged BSTR and comparing them
        /// natively. The finally block zeroes and frees both copies so the plain text does not stay
        /// in memory. The constrained-region preparation helps that cleanup run even under resource
        /// pressure.
        /// </summary>
        public static bool SecureStringsEqual(SecureString s1, SecureString s2)
        {
            bool ret = false;
            IntPtr x = IntPtr.Zero;
            IntPtr y = IntPtr.Zero;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                x = Marshal.SecureStringToBSTR(s1);
                y = Marshal.SecureStringToBSTR(s2);

                ret = lstrcmp(x, y) == 0;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(x);
                Marshal.ZeroFreeBSTR(y);
            }

            return ret;
        }
        #endregion
        
        SecureString _encryptionPassword;
        string _actionButtonContent;

        #region ICommand
        public CommandBase OkCommand { get; private set; }
        #endregion

        public BackupOptionsViewModel(BackupRestoreModel model)
        {
            _model = model;

            _state = BackupOptionsState.OPTIONS;
            // Set before any view binds to it, since the setter raises no change notification.
            ActionButtonContent = Language.BackupRestoreOk;

            SheetViewModel = new BackupOptionsSheetViewModel(_model);

            // OK runs only while OkCanExecute allows it.
            OkCommand = new CommandBase(
                p =>
                {
                    OkExecute();
                }
                ,p =>
                {
                    return OkCanExecute();
                }
            );
        }

        public BackupOptionsSheetView SheetView { get; set; }

        /// <summary>
        /// These read-only properties forward to the sheet view model so the dialog can bind to
        /// them directly.
        /// </summary>
        public string FileName
        {
            get
            {
                return SheetViewModel.FileName;
            }
        }
        public bool BackupFull
        {
            get
            {
                return SheetViewModel.BackupFull;
            }
        }
        
        public bool BackupQuick
        {
            get
            {
                return SheetViewModel.BackupQuick;
            }
        }

        public bool BackupCustom
        {
            get
            {
                return SheetViewModel.BackupCustom;
            }
        }
       
        public bool Memory
        {
            get
            {
                return SheetViewModel.Memory;
            }
        }
        public bool Encryption
        {
            get
            {
                return SheetViewModel.Encryption;
            }
        }
        public bool SaveAsDefault
        {
            get;
            set;
        }
        public bool SkipManual
        {
            get
            {
                return SheetViewModel.SkipManual;
            }
        }
        public bool SkipAuto
        {
            get
            {
                return SheetViewModel.SkipAuto;
            }
        }

        public SecureString EncryptionPassword
        {
            get
            {
                return _encryptionPassword;
            }

            // Makes the stored secure string read-only, so the instance passed in can no longer be
            // modified by any holder.
            set
            {
                _encryptionPassword = value;
                _encryptionPassword.MakeReadOnly();
            }
        }

        public string ActionButtonContent
        {
            get
            {
                return _actionButtonContent;
            }

            // No notification here; SetState raises ActionButtonContent itself after changing it.
            set
            {
                _actionButtonContent = value;                                
            }
        }

        public string GetBackupFileName()
        {
            return SheetViewModel.GetBackupFileName();
        }

        /// <summary>
        /// Pushes the state to the sheet and sets the action button to the OK text in OPTIONS state
        /// and the backup text otherwise.
        /// </summary>
        public void SetState(BackupOptionsState state)
        {
            _state = state;

            SheetViewModel.SetState(state);
        
            if (_state == BackupOptionsState.OPTIONS)
            {                
                ActionButtonContent = Language.BackupRestoreOk;
            }
            else
            {
                ActionButtonContent = Language.BackupText;
            }

            OnPropertyChanged("ShowOptions");
            OnPropertyChanged("ActionButtonContent");
        }

        public void LoadOptions()
        {
            SheetViewModel.LoadOptions();
        }

        public void LoadDeviceDatabases(IDevice device, object token)
        {
            SheetViewModel.LoadDeviceDatabases(device, token);
        }

        public DateTime? GetBackupLastTime()
        {
            return SheetViewModel.GetBackupLastTime();
        }

        public bool SaveBackupLastTime(DateTime time)
        {
            return SheetViewModel.SaveBackupLastTime(time);
        }

        public bool GetAutoClose(Operation operation)
        {
            return SheetViewModel.GetAutoClose(operation);
        }

        public bool SaveAutoClose(bool autoClose, Operation operation)
        {
            return SheetViewModel.SaveAutoClose(autoClose, operation);
        }

        public bool GetNoWarningForMemory()
        {
            return SheetViewModel.GetNoWarningForMemory();
        }

        public bool SaveNoWarningForMemory()
        {
            return SheetViewModel.SaveNoWarningForMemory();
        }

        /// <summary>
        /// Same rule as the sheet's ShowFileOptions: visible only in BACKUP or AUTOBACKUP.
        /// </summary>
        public Visibility ShowOptions
        {
            get
            {
                if (_state != BackupOptionsState.BACKUP
                    && _state != BackupOptionsState.AUTOBACKUP) return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public List<IDeviceDatabaseInformation> GetSelectedDatabaseNames(IDeviceDatabaseList deviceDatabases, 
            bool allSelected)
        {
            return SheetViewModel.BackupListViewModel.GetSelectedDatabaseNames(deviceDatabases, allSelected);
        }

        public List<IDeviceDatabaseInformation> GetQuickSyncDatabaseNames(IDeviceDatabaseList deviceDatabases)
        {
            return SheetViewModel.BackupListViewModel.GetQuickSyncDatabaseNames(deviceDatabases);
        }

        /// <summary>
        /// Shows the dialog modally and returns true only when it closes with a true DialogResult.
        /// Views are created fresh on each call, and their references are cleared at the end.
        /// </summary>
        public bool ShowView(Window owner, TransportType? transportType)
        {
            bool result = false;

            SaveAsDefault = false;
            SheetView = new BackupOptionsSheetView(SheetViewModel);
            _view = new BackupOptionsView(this);
            _view.Owner = owner;

            // The list and location views are attached to the sheet before ShowDialog so its
            // content has them to display.
            SheetViewModel.BackupListView = new BackupListViewView(SheetViewModel.BackupListViewModel);
            SheetViewModel.BackupLocationView = new BackupOptionLocationView(SheetViewModel.BackupLocationViewModel);

            // A USB connection to a device with an internal SD card sets the memory warning, which
            // disables the memory option through EnableMemory.
            if (transportType != null && transportType == TransportType.USB && _model.HasInternalSDCard)
            {
                SheetViewModel.MemoryWarning = true;
            }
            
            _view.ShowDialog();

            if (_view.DialogResult != null && _view.DialogResult.Value)
            {
                result = true;

                // The chosen location is saved on any confirmed close, whatever the state.
                SheetViewModel.BackupLocationViewModel.Save();

                if (_state == BackupOptionsState.OPTIONS)
                {
                    SheetViewModel.SaveSettings();
                }
                else
                {
                    // For a backup run the password is taken from the sheet's PasswordBox.
                    // SaveAsDefault also sets this mode's skip flag, which turns its show-when
                    // setting off, and then saves.
                    EncryptionPassword = SheetView.password.SecurePassword;

                    if (SaveAsDefault)
                    {
                        if (_state == BackupOptionsState.BACKUP)
                        {
                            SheetViewModel.SkipManual = true;
                        }
                        else if (_state == BackupOptionsState.AUTOBACKUP)
                        {
                            SheetViewModel.SkipAuto = true;
                        }

                        SheetViewModel.SaveSettings();
                    }
                }
            }
            else
            {
                // A cancelled or closed dialog discards unsaved changes to both the configuration
                // and the location.
                SheetViewModel.RevertSettings();
                SheetViewModel.BackupLocationViewModel.Revert();
            }

            // The warning is cleared so the next showing starts without it.
            SheetViewModel.MemoryWarning = false;

            SheetViewModel.BackupListView = null;
            SheetViewModel.BackupLocationView = null;
            SheetView = null;
            _view = null;

            return result;
        }

        #region commands
        internal void OkExecute()
        {
            // Setting DialogResult true is what makes ShowView treat the close as confirmed.
            _view.DialogResult = true;
            _view.Close();
        }

        internal bool OkCanExecute()
        {
            // OK is blocked when the file name is invalid, or when a Custom backup has nothing
            // selected and memory is not chosen.
            if (SheetViewModel.IsFileNameInvalid || 
                (!SheetViewModel.Memory && SheetViewModel.BackupType == BackupOptionsType.Custom && 
                SheetViewModel.BackupListViewModel.SelectedSet.Count <= 0))
            {
                return false;
            }

            // Otherwise OK is allowed in OPTIONS state, with encryption off, or when no validation
            // flag is set. With encryption on in BACKUP state and NO_PASSWORD set, it stays
            // disabled.
            if (_state == BackupOptionsState.OPTIONS ||
                !SheetViewModel.Encryption ||
                SheetViewModel.Validate == BackupOptionsValidate.NO_ERROR)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Both methods end by returning the dialog to OPTIONS state.
        /// </summary>
        public void RevertSettings()
        {
            SheetViewModel.RevertSettings();
            SetState(BackupOptionsState.OPTIONS);
        }

        public void SaveSettings()
        {
            SheetViewModel.SaveSettings();
            SetState(BackupOptionsState.OPTIONS);
        }
     }

    /// <summary>
    /// Returns null in both directions for any input.
    /// </summary>
    public class DatabaseConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Formats a byte count through the shell's StrFormatByteSizeW into a short text with a unit,
    /// using a 20-character buffer.
    /// </summary>
    public static class FileSizeFormatter
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrFormatByteSizeW(
            ulong fileSize,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer,
            uint bufferSize);

        public static string ToFileSize(UInt64 fileSize)
        {
            StringBuilder sb = new StringBuilder(20);
            StrFormatByteSizeW(fileSize, sb, 20);

            return sb.ToString();
        }
    }
}
