using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Input;
using CalneVio.CertSync.Resources;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using System.Windows;
using System.Windows.Forms;


namespace CalneVio.CertSync.ViewModel
{
    /// <summary>
    /// The Keystore password view model performs client side validation of the keystore password fields 
    /// and tracks the state of the password prompt.
    /// </summary>
    internal class StorePasswordPromptViewModel : ViewModelBase
    {

        #region private members

        // we cache the device pin to reset the total attempts count when necessary
        private static uint _pin;

        /// <summary>
        /// The current validation state of the message prompt. 
        /// </summary>
        private bool _isError;

        ///<summary>
        /// Describes the current state that the prompt is in
        ///</summary>
        private PasswordState _state;

        /// <summary>
        /// The secure string associated with the password value in the UI. Password strings are required
        /// to be stored as secure strings and when serialized, we need to marshall them into an unsecure
        /// type. Therefore, we attempt to limit the amount of time we hold an unsecure type and reset it
        /// once not in use.
        /// </summary>
        private SecureString _password;

        /// <summary>
        /// Used for the message prompt when we need to query for a new password. This impacts the appearance of the
        /// textbox that the user will type the password into. The standard password box hides typed requests while
        /// the "new password" dialog provides a textbox with normal (unhidden) input and includes a second box for 
        /// validating the secure password. 
        /// </summary>
        private bool _isNewPassword;

        /// <summary>
        /// Flag that indicates whether the prompt is active and in a state to respond, as opposed
        /// to having multiple instances answer the same request.
        /// </summary>
        public bool IsActive;

        #endregion

        #region Constructors

        /// <summary>
        /// StorePasswordPromptViewModel initializer takes a device passed in by the presenter on creation. The attempt count
        /// logic handles the cases where this password prompt is getting a new password or a pin wipe warning.
        /// </summary>
        /// <param name="device">The device parameter must be non-null.
        /// The device is used to determine when the total attempt count is reset</param>
        /// <param name="NumberAttempted">The current remaining number of attempts available to open the keystore</param>
        /// <param name="attemptsMax">The total number of attempts before the keystore is wiped</param>
        /// <param name="newPassword">True, indicates that this is a request for a new password and the UI is displayed
        /// with two password textboxes instead of hiding the password entry.</param>
        public StorePasswordPromptViewModel(IDevice device, int NumberAttempted, int attemptsMax, bool newPassword)
        {
            State = PasswordState.Ok;
            Device = device;
            RemainingAttempts = NumberAttempted;
            AttemptsMax = attemptsMax;
            IsNewPassword = newPassword;
            // _pin is static, so TotalAttempts is set only when the prompt opens for a device PIN
            // different from the last one seen; later prompts for the same PIN keep the first
            // total.
            if (device.PIN != _pin)
            {
                // A zero maximum falls back to the remaining count, e.g. remaining 5 and max 0
                // gives TotalAttempts 5. This changes only the parameter, not AttemptsMax.
                attemptsMax = attemptsMax == 0 ? NumberAttempted : attemptsMax;
                TotalAttempts = attemptsMax;
                _pin = device.PIN;
            }

            // LastTry is set when remaining equals the maximum and the maximum is positive, e.g.
            // 10 of 10; it is not set when both are 0.
            if (AttemptsMax == RemainingAttempts && AttemptsMax > 0)
            {
                State |= PasswordState.LastTry;
            }

            // Remaining above the maximum, e.g. 11 against 10, is read as the wipe case.
            if (RemainingAttempts > AttemptsMax)
            {
                State |= PasswordState.Wipe;
            }
            // Any flag beyond Ok opens the prompt in the error state.
            IsError = State != PasswordState.Ok;

            // The command clears only IsError; State and its flags stay as they are.
            ResetErrorCommand = new CommandBase(arg =>
                                {
                                    IsError = false;
                                });
        }

        #endregion

        #region Interface methods

        /// <summary>
        /// The Device.
        /// </summary>
        /// <value>The device.</value>
        public IDevice Device { get; private set; }

        /// <summary>
        /// The number of allowed attempts to validate the keystore
        /// </summary>
        /// <value>The number of attemps remaining.</value>
        public static int TotalAttempts { get; private set; }

        /// <summary>
        /// The number of allowed attempts remaining before the device wipes the keystore. 
        /// </summary>
        /// <value>The number of remaining attempts.</value>
        public int RemainingAttempts { get; private set; }

        /// <summary>
        /// Gets or sets the attempts maximum.
        /// </summary>
        /// <value>The attempts maximum.</value>
        public int AttemptsMax { get; private set; }
        #endregion

        #region Data Binding

        /// <summary>
        /// Command that clears the error state.
        /// </summary>
        public ICommand ResetErrorCommand { get; private set; }

        /// <summary>
        /// Gets whether the error state can be reset.
        /// </summary>
        public bool CanResetError
        {
            // The wipe state can never be reset from the prompt, even while in error.
            get { return IsError && (State & PasswordState.Wipe) == 0; }
            // The setter ignores its value and only raises the change notification; the getter
            // recomputes from IsError and State.
            set { OnPropertyChanged("CanResetError"); }
        }

        /// <summary>
        /// Gets or sets the is error, forcing validation and clears the button state
        /// to ensure that they don't make requests when the keystore does not validate.
        /// </summary>
        /// <value><c>true</c> if this instance is error; otherwise, <c>false</c>.</value>
        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
                // Assigning CanResetError is how the change notification is raised; the value
                // assigned is discarded.
                CanResetError = !value;
                OnPropertyChanged("IsError");
            }
        }

        /// <summary>
        /// Gets the text for the cancel button. When this is a pin wipe warning, the cancel button should say "Close". 
        /// Otherwise, it is a A cancel button
        /// </summary>
        /// <value>The text for the cancel button </value>
        public string CancelButtonContent
        {
            get
            {
                if ((State & PasswordState.Wipe) == PasswordState.Wipe)
                {
                    return Language.Close;
                }
                return Language.Cancel;
            }
        }


        /// <summary>
        /// Gets or sets the current state of the prompt.
        /// </summary>
        /// <value>The prompt state.</value>
        public PasswordState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Every derived property that reads State must be raised here, or the view keeps
                // its stale value.
                _state = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("OKButtonEnabled");
                OnPropertyChanged("IsCapsLockOn");
                OnPropertyChanged("CapsOnWarning");
            }
        }

        /// <summary>
        /// The title of this dialog used by the close button for accessibility tools
        /// </summary>
        /// <value>The prompt title.</value>
        public string PasswordPromptTitle
        {
            get { return Language.PasswordPromptTitle; }
        }

        /// <summary>
        /// Gets or sets the password entered by the user. The value is made read-only once set.
        /// </summary>
        public SecureString Password
        {
            get { return _password; }
            set
            {
                _password = value;
                // Once made read-only, the SecureString cannot be appended to, so the caller must
                // pass a fresh instance each time; a null value throws here after the field is
                // already set.
                _password.MakeReadOnly();

            }
        }

        /// <summary>
        /// Gets or sets the attempts remaining.
        /// </summary>
        /// <value>The attempts remaining.</value>
        public string AttemptsRemaining { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is new password. This determines the visibility of the 
        /// hidden password box and the "new password" box where the user can type in their password in an unhidden manner.
        /// </summary>
        /// <value><c>true</c> if new password is used to create a new keystore password; <c>false</c>.</value>
        public bool IsNewPassword
        {
            get { return _isNewPassword; }
            set
            {
                _isNewPassword = value;
                OnPropertyChanged("ShowNewPasswordBox");
                OnPropertyChanged("ShowRegularPasswordBox");
                OnPropertyChanged("ShowNewPasswordBoxVisibility");
            }
        }

        /// <summary>
        /// Determines whether the control to create a new password should be displayed. 
        /// </summary>
        /// <value>
        ///  <c>true</c> if the new password is set; otherwise, <c>false</c>.
        /// </value>
        public bool ShowNewPasswordBox
        {
            // Exactly one of ShowNewPasswordBox and ShowRegularPasswordBox is true at any time.
            get { return IsNewPassword; }
        }

        /// <summary>
        /// Gets the visibility of the control used to create a new password. 
        /// </summary>
        /// <value>
        ///  Visible when this prompt asks for a new password; otherwise, collapsed. 
        /// </value>
        public Visibility ShowNewPasswordBoxVisibility
        {
            get
            {
                if (!ShowNewPasswordBox)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Determines whether the regular password control to hide the user typed password should be displayed. 
        /// </summary>
        /// <value>
        ///  If true, this prompt will hide the users password from display; otherwise, the control is used for entry 
        ///  of a new sceure password. 
        /// </value>
        public bool ShowRegularPasswordBox
        {
            get { return !IsNewPassword; }
        }

        /// <summary>
        /// Gets the path to the prompt image source value.
        /// </summary>
        /// <value>The prompt image source value.</value>
        public string StoreImage
        {
            get
            {
                // Wipe takes precedence over the Invalid and NotReady icons because it is checked
                // first.
                if ((State & PasswordState.Wipe) > 0)
                {
                    return "pack://application:,,,/CalneVio.CertSync;Component/Resources/Error.png";
                }
                if (((State & PasswordState.Invalid) > 0) || ((State & PasswordState.NotReady) > 0))
                {
                    return "pack://application:,,,/CalneVio.CertSync;Component/Resources/warning.png";
                }
                return "pack://application:,,,/CalneVio.CertSync;Component/Resources/KeyStoreDialogIcon.png";
            }
        }

        /// <summary>
        /// Gets the caps lock warning text when caps lock is on; otherwise, null.
        /// </summary>
        /// <value>The caps on warning.</value>
        public string CapsOnWarning
        {
            get
            {
                // Read live from the keyboard on each get, so the text updates only when a
                // notification for CapsOnWarning is raised.
                return IsCapsLockOn ? Language.CapsLockOn : null;
            }
        }

        /// <summary>
        /// Gets whether there the users input password does not validate, indicating that they likely fat finnered their input.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                // New-password checks report one message in this order: length, then sequence,
                // then mismatch. When none is set, null is returned.
                if (IsNewPassword)
                {
                    // minimum password length
                    if ((State & PasswordState.MinimumCharactersNotMet) > 0)
                    {
                        return Language.MinimumPasswordCharacters;
                    }

                    // alpha-numeric sequence detection, e.g. passwords "123456", "abcdef".
                    if ((State & PasswordState.CyclicPassword) > 0)
                    {
                        return Language.PasswordSequence;
                    }

                    // passwords don't match case
                    if ((State & PasswordState.DifferentPasswords) > 0)
                    {
                        return Language.PasswordMismatch;
                    }
                }
                else
                {
                    if (State != PasswordState.Ok)
                    {
                        // password wipe has occurred; this warning takes highest precedence
                        if ((State & PasswordState.Wipe) > 0)
                        {
                            return Language.DeviceWipeInitiated;
                        }

                        // When both NotReady and Invalid are set, the two messages are joined with
                        // no separator in between.
                        string msg = "";

                        // show caps lock warning message
                        if ((State & PasswordState.NotReady) > 0)
                        {
                            msg += Language.CapsLockOn;
                        }

                        // failed validation due to an Invalid password
                        if ((State & PasswordState.Invalid) > 0)
                        {
                            msg += Language.AttempsExceeded;
                        }

                        return msg;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a formatted display of the password text with the number of remaining tries.
        /// </summary>
        /// <value>The password text.</value>
        public string PasswordText
        {
            // The Password resource format string receives remaining attempts as {0} and the
            // maximum as {1}.
            get { return String.Format(Language.Password, RemainingAttempts, AttemptsMax); }
        }

        /// <summary>
        /// Gets OK button enabled value.
        /// </summary>
        /// <value>The OK button enabled value.</value>
        public bool OKButtonEnabled
        {
            // False only in the wipe state; in every other state the OK button reads as enabled.
            get { return (State & PasswordState.Wipe) == 0; }
        }

        /// <summary>
        /// Gets whether the caps lock is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is caps lock on; otherwise, <c>false</c>.</value>
        public bool IsCapsLockOn
        {
            // Reads the live keyboard state, so the value can differ between calls even if State
            // has not changed.
            get { return Control.IsKeyLocked(Keys.CapsLock); }
        }
        #endregion

        # region Security Helpers

        /// <summary>
        /// Converts To unsecure string.
        /// </summary>
        /// <param name="securePassword">The secure password.</param>
        /// <returns></returns>
        public static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            string unsecure;
            try
            {
                // The plain text exists only in unmanaged memory between these two calls; the
                // finally block zeroes and frees it even if the copy throws.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                unsecure = Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // When the first call throws, IntPtr.Zero is passed here.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }

            return unsecure;
        }

        /// <summary>
        /// True, if the first value is the same as the second value.
        /// </summary>
        /// <param name="firstValue">The first value.</param>
        /// <param name="secondValue">The second value.</param>
        /// <returns>
        ///   <c>true</c> if the specified values are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSecureStringsEqual(SecureString firstValue, SecureString secondValue)
        {
            // Two null values compare as unequal, so an empty confirmation never matches.
            if (firstValue == null || secondValue == null)
                return false;

            // Differing lengths are rejected before either value is copied into plain text.
            if (firstValue.Length != secondValue.Length)
                return false;

            IntPtr valuePtr = IntPtr.Zero;
            IntPtr valuePtr2 = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(firstValue);
                valuePtr2 = Marshal.SecureStringToBSTR(secondValue);

                string plainValue1 = Marshal.PtrToStringBSTR(valuePtr);
                string plainValue2 = Marshal.PtrToStringBSTR(valuePtr2);

                return plainValue1.Equals(plainValue2);
            }
            finally
            {
                // Each BSTR is freed only if it was allocated, so a failure on the second copy
                // still zeroes the first.
                if (valuePtr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(valuePtr);

                if (valuePtr2 != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(valuePtr2);
            }
        }

        /// <summary>
        /// Determines whether the specified password has cyclic (alpha-numeric sequence)
        /// characters; e.g. "123456", "abcdef", etc.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>true if the specified password is cyclic; otherwise, false.</returns>
        public bool IsPasswordCyclic(SecureString password )
        {
            // length counts how many leading characters keep the same step; it stays 1 when the
            // check throws.
            int length = 1;
            try
            {
                string pass = ConvertToUnsecureString(password);
                char[] pw = pass.ToCharArray();
                // Passwords shorter than two characters throw here, and the catch leaves length at
                // 1. A one-character password then counts as cyclic, while an empty one does not.
                int diff = pw[1] - pw[0];
                for (length = 1; length < pw.Length; length++)
                {
                    char current = pw[length];
                    char previous = pw[length - 1];

                    // A run continues only while the step is constant and both characters are
                    // letters or digits, e.g. "1357" with step 2 is cyclic, while "aaaa" with step
                    // 0 is cyclic too.
                    if ((current - previous != diff) || !IsAlphanumeric(previous) || !IsAlphanumeric(current))
                        break;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Could not check if the keystore password is cyclic. ", ex);
            }

            // Cyclic only when the loop ran to the end, i.e. the whole password follows one step.
            if (length >= password.Length)
                return true;

            return false;
        }

        public bool IsAlphanumeric(char ch)
        {
            // Char.IsNumber also accepts non-ASCII numerics such as fractions and superscripts,
            // and Char.IsLetter accepts letters in any script.
            return Char.IsNumber(ch) || Char.IsLetter(ch);
        }
        #endregion
    }
}
