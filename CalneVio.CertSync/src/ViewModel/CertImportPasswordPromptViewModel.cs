/*
 * Backs a password prompt dialog whose look is driven by a PasswordState flag value. Assigning
 * State raises change notifications for the derived binding properties: icon, error text, Caps
 * Lock warning, OK and Cancel buttons, and reset ability. Callers therefore change the dialog by
 * setting State rather than each property. IsError and CanResetError form a separate pair, which
 * ResetErrorCommand clears. Two helpers unwrap SecureString contents into managed strings and zero
 * and free the unmanaged copies they make.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Security;
using CalneVio.Services.Device;
using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.CertSync.ViewModel
{
    class CertImportPasswordPromptViewModel : ViewModelBase
    {
        public bool IsActive;

        private bool _isError;
        private PasswordState _state;
        private SecureString _password;

        public IDevice Device { get; private set; }
        /// <summary>
        /// TotalAttempts is static, so one value is shared by every instance of this view model.
        /// </summary>
        public static int TotalAttempts { get; private set; }
        public int RemainingAttempts { get; private set; }
        public int AttemptsMax { get; private set; }

        public ICommand ResetErrorCommand { get; private set; }

        /// <summary>
        /// Except for 'wipe' state CanResetError has same logic as IsError.
        /// </summary>
        public bool CanResetError
        {
            get
            {
                // Example: IsError true with State Ok gives true, while IsError true with the Wipe
                // bit set gives false.
                return IsError && (State & PasswordState.Wipe) == 0;
            }
            set
            {
                // The assigned value is ignored. The setter only raises a notification so bindings
                // re-read the getter, which is what IsError relies on.
                OnPropertyChanged("CanResetError");
            }
        }

        /// <summary>
        /// Allows us to tie two UI elements visibility to a single logical property.
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                // _isError is stored first so that the getter, re-read after this notification,
                // already sees the new value. The !value passed here has no effect of its own.
                CanResetError = !value;
                OnPropertyChanged("IsError");
            }
        }

        public CertImportPasswordPromptViewModel()
        {
            // Assigning through the property rather than the field raises the initial
            // notifications. ResetErrorCommand clears only IsError and leaves State as it is.
            State = PasswordState.Ok;
            ResetErrorCommand = new CommandBase(arg =>
            {
                IsError = false;
            });
        }

        #region Bindings

        /// <summary>
        /// Changes label of Cancel button: 'Cancel' => 'Close'
        /// </summary>
        public string CancelButtonContent
        {
            get
            {
                if((State & PasswordState.Wipe) == PasswordState.Wipe)
                {
                    return Resources.Language.Close;
                }
                else
                {
                    return Resources.Language.Cancel;
                }
            }
        }

        public PasswordState State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Besides the getters that read State, IsCapsLockOn and CapsOnWarning are
                // refreshed here too, so the Caps Lock check is re-read each time State is
                // assigned. PasswordText is not refreshed because it depends only on the attempt
                // counts.
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("OKButtonEnabled");
                OnPropertyChanged("IsCapsLockOn");
                OnPropertyChanged("CapsOnWarning");
                OnPropertyChanged("StoreImage");
                OnPropertyChanged("CancelButtonContent");
                OnPropertyChanged("CanResetError");
            }
        }

        public string PasswordPromptTitle
        {
            get { return Resources.Language.PasswordPromptTitle; }
        }

        public SecureString Password
        {
            get
            {
                return _password;
            }
            set
            {
                // The caller's SecureString instance itself becomes read-only and can no longer be
                // modified afterwards. Assigning null throws at MakeReadOnly.
                _password = value;
                _password.MakeReadOnly();
            }
        }

        //Helper property to display remaining attempts
        public string AttemptsRemaining { get; set; }

        public string StoreImage
        {
            get
            {
                // Flags are checked in priority order: Wrong|Wipe gives Error.png, Wipe alone
                // gives warning.png, and Ok gives the key store icon.
                if((State & PasswordState.Wrong) > 0)
                {
                    return "pack://application:,,,/CalneVio.CertSync;Component/Resources/Error.png";
                }
                else if((State & PasswordState.Missing) > 0 || (State & PasswordState.Wipe) > 0)
                {
                    return "pack://application:,,,/CalneVio.CertSync;Component/Resources/warning.png";
                }
                else
                {
                    return "pack://application:,,,/CalneVio.CertSync;Component/Resources/KeyStoreDialogIcon.png";
                }
            }
        }

        public string CapsOnWarning
        {
            get
            {
                // IsCapsLockOn queries the keyboard on each read, so the warning reflects the key
                // state at the last binding refresh.
                if(IsCapsLockOn)
                {
                    return Resources.Language.CapsLockOn;
                }
                return null;
            }
        }

        public string ErrorMessage
        {
            get
            {
                // Only the Incorrect bit produces a message; Wrong, Missing or Wipe alone leave it
                // null.
                if((State & PasswordState.Incorrect) > 0)
                {
                    return Resources.Language.IncorrectPassword;
                }
                return null;
            }
        }

        public string PasswordText
        {
            get
            {
                return string.Format(Resources.Language.Password, RemainingAttempts, AttemptsMax);
            }
        }

        public bool OKButtonEnabled
        {
            get
            {
                // OK is enabled in every state but Wipe.
                if((State & PasswordState.Wipe) > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Observable.
        /// </summary>
        public bool IsCapsLockOn
        {
            get { return System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital); }
        }

        #endregion

        /// <summary>
        /// Converts secure string to unsecure string
        /// </summary>
        /// <param name="securePassword"></param>
        /// <returns></returns>
        public static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
            {
                throw new ArgumentNullException("securePassword");
            }

            string unSecureString;
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The value is decrypted into an unmanaged Unicode buffer and copied into a
                // managed string. The finally block zeroes and frees that buffer even when the
                // copy throws.
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                unSecureString = System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }

            return unSecureString;
        }

        /// <summary>
        /// Checks if securestrings are equal. This method also checks the length of the secure strings
        /// </summary>
        /// <param name="firstValue"></param>
        /// <param name="secondValue"></param>
        /// <returns></returns>
        public bool IsSecureStringsEqual(SecureString firstValue, SecureString secondValue)
        {
            // Any null argument gives false, including both being null. Lengths are compared
            // first, so values of different length return without being decrypted.
            if ((null == firstValue) || (null == secondValue))
            {
                return false;
            }

            if (firstValue.Length != secondValue.Length)
            {
                return false;
            }

            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;

            try
            {
                bstr1 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(firstValue);
                bstr2 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secondValue);

                // Equals on the two managed copies is an ordinal comparison, so case and every
                // character must match.
                string str1 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr1);
                string str2 = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr2);

                return str1.Equals(str2);
            }
            finally
            {
                // Each pointer is zero-freed only if it was allocated, so a failure on the second
                // conversion still releases the first.
                if (bstr1 != IntPtr.Zero) System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr1);
                if (bstr2 != IntPtr.Zero) System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr2);
            }
        }
    }
}
