using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace CalneVio.AutoUpdate.Model
{    
    /// <summary>
    /// Holds the install percentage, from 0 to 100, that is sent with InstallProgressChanged.
    /// </summary>
    public struct InstallProgress
    {
        public int Progress { get; set; }     
    }

    public class MsiWrapper
    {
        /// <summary>
        /// Another installer is already running.
        /// </summary>
        internal const uint ERROR_INSTALLER_ALREADY_RUNNING = 1618;
        /// <summary>
        /// Another version of this product is already installed.
        /// </summary>
        internal const uint ERROR_ANOTHER_VERSION_INSTALLED = 1638;
        /// <summary>
        /// A policy is not allowing to install this product.
        /// </summary>
        internal const uint ERROR_CANNOT_INSTALL_IT_POLICY = 1625;
        /// <summary>OK button pressed in the dialog.</summary>
        internal const int IDOK = 1;
        /// <summary>Cancel button pressed in the dialog.</summary>
        internal const int IDCANCEL = 2;
        /// <summary>No button pressed in the dialog.</summary>
        internal const int IDNO = 7;
        /// <summary>No user interface, all messages are sent to the installation message handler.</summary>
        internal const uint INSTALLUILEVEL_NONE = 2;
        /// <summary>
        /// Use only source resolution, no UI. Normally MSI will attempt to resolve a source for a file that 
        /// is needed if it does not exist. Use of this UI level inhibits this 
        /// behavior.
        /// </summary> 
        internal const uint INSTALLUILEVEL_SOURCERESONLY = 256;
        /// <summary>
        /// Default installation: Local install except for any features whose Attributes setting specifies that 
        /// they should be installed to source. If a feature's Attributes setting 
        /// omits features to source and its ADDLOCAL setting is less than 3, the 
        /// feature will be installed to run from the source location.
        /// </summary>
        internal const uint INSTALLTYPE_DEFAULT = 0;
        /// <summary>Network image install.</summary>
        internal const uint INSTALLTYPE_NETWORK_IMAGE = 0;
        /// <summary>
        /// Single instance install: Features are installed to run from the source 
        /// location. This option is only valid when all features are installed with 
        /// this option or when a patch is applied.
        /// </summary> 
        internal const uint INSTALLTYPE_SINGLE_INSTANCE = 0;
        /// <summary>
        /// Premature termination, possibly fatal out of memory.
        /// </summary>
        internal const uint INSTALLMESSAGE_FATALEXIT = 0x00000000;
        /// <summary>
        /// Formatted error message, user may ignore.
        /// </summary>        
        internal const uint INSTALLMESSAGE_ERROR = 0x01000000;
        /// <summary>
        /// Formatted warning message, continue.
        /// </summary>
        internal const uint INSTALLMESSAGE_WARNING = 0x02000000;
        /// <summary>
        /// Formatted information message, user may cancel.
        /// </summary>        
        internal const uint INSTALLMESSAGE_USER = 0x03000000;
        /// <summary>
        /// Informative message for log.
        /// </summary>        
        internal const uint INSTALLMESSAGE_INFO = 0x04000000;
        /// <summary>
        /// List of files in use that need to be replaced.
        /// </summary>
        internal const uint INSTALLMESSAGE_FILESINUSE = 0x05000000;
        /// <summary>
        /// Request to determine a valid source location.
        /// </summary>
        internal const uint INSTALLMESSAGE_RESOLVESOURCE = 0x06000000;
        /// <summary>
        /// Insufficient disk space message.
        /// </summary>
        internal const uint INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000;
        /// <summary>
        /// Start of action: Action name in Property , informative.
        /// </summary> 
        internal const uint INSTALLMESSAGE_ACTIONSTART = 0x08000000;
        /// <summary>
        /// Informative data recordRecord: Keys with record 
        /// format.  Field 0 is user has returned IDCANCEL.
        /// </summary>
        internal const uint INSTALLMESSAGE_ACTIONDATA = 0x09000000;
        /// <summary>
        /// Progress gauge info: Units so far in Property , total units in 
        /// Property
        /// 
        /// </summary>
        internal const uint INSTALLMESSAGE_PROGRESS = 0x0A000000;
        /// <summary>Product information for logging.</summary>
        internal const uint INSTALLMESSAGE_COMMONDATA = 0x0B000000;
        /// <summary>Sent prior to UI initialization, no field.</summary>
        internal const uint INSTALLMESSAGE_INITIALIZE = 0x0C000000;
        /// <summary>Sent after UI termination, no fields.</summary>
        internal const uint INSTALLMESSAGE_TERMINATE = 0x0D000000;
        /// <summary>Sent prior to display or authored dialog or wizard.</summary>
        internal const uint INSTALLMESSAGE_SHOWDIALOG = 0x0E000000;
        /// <summary>Log a fatal error.</summary>
        internal const uint INSTALLLOGMODE_FATALEXIT = (1 << (int)(INSTALLMESSAGE_FATALEXIT >> 24)); // 0x00000001 
        /// <summary>Log an error.</summary>
        internal const uint INSTALLLOGMODE_ERROR = (1 << (int)(INSTALLMESSAGE_ERROR >> 24)); // 0x00000002 */
        /// <summary>Log a warning.</summary>
        internal const uint INSTALLLOGMODE_WARNING = (1 << (int)(INSTALLMESSAGE_WARNING >> 24)); // 0x00000004 
        /// <summary>Log a user request.</summary>
        internal const uint INSTALLLOGMODE_USER = (1 << (int)(INSTALLMESSAGE_USER >> 24)); // 0x00000008 
        /// <summary>Log an informational message.</summary>
        internal const uint INSTALLLOGMODE_INFO = (1 << (int)(INSTALLMESSAGE_INFO >> 24)); // 0x00000010 
        /// <summary>Log resolving a source.</summary>
        internal const uint INSTALLLOGMODE_RESOLVESOURCE = (1 << (int)(INSTALLMESSAGE_RESOLVESOURCE >> 24)); // 0x00000040 
        /// <summary>Log an out-of-disk-space message.</summary>
        internal const uint INSTALLLOGMODE_OUTOFDISKSPACE = (1 << (int)(INSTALLMESSAGE_OUTOFDISKSPACE >> 24)); // 0x00000080 
        /// <summary>Log an action start.</summary>
        internal const uint INSTALLLOGMODE_ACTIONSTART = (1 << (int)(INSTALLMESSAGE_ACTIONSTART >> 24)); // 0x00000100 
        /// <summary>Log an action-specific record.</summary>
        internal const uint INSTALLLOGMODE_ACTIONDATA = (1 << (int)(INSTALLMESSAGE_ACTIONDATA >> 24)); // 0x00000200 
        /// <summary>Log common properties.</summary>
        internal const uint INSTALLLOGMODE_COMMONDATA = (1 << (int)(INSTALLMESSAGE_COMMONDATA >> 24)); // 0x00000800 */ 
        /// <summary>Log the UI property dump.</summary>
        internal const uint INSTALLLOGMODE_PROPERTYDUMP = 0x00000400; // not used
        /// <summary>Verbose log.</summary>
        internal const uint INSTALLLOGMODE_VERBOSE = (1 << (int)((INSTALLMESSAGE_INITIALIZE | 0xF0) >> 24)); // 0x00001000 */
        /// <summary>Log with extra debugging information.</summary>
        internal const uint INSTALLLOGMODE_EXTRADEBUG = (1 << (int)((INSTALLMESSAGE_TERMINATE | 0xF0) >> 24)); // 0x00002000
        /// <summary>Log progress information.</summary>
        internal const uint INSTALLLOGMODE_PROGRESS = (1 << (int)(INSTALLMESSAGE_PROGRESS >> 24)); // 0x00000400  
        /// <summary>Log initializing UI.</summary>
        internal const uint INSTALLLOGMODE_INITIALIZE = (1 << (int)(INSTALLMESSAGE_INITIALIZE >> 24)); // 0x00001000 
        /// <summary>Log terminating UI.</summary>
        internal const uint INSTALLLOGMODE_TERMINATE = (1 << (int)(INSTALLMESSAGE_TERMINATE >> 24)); // 0x00002000 
        /// <summary>Log showing a dialog.</summary>
        internal const uint INSTALLLOGMODE_SHOWDIALOG = (1 << (int)(INSTALLMESSAGE_SHOWDIALOG >> 24)); // 0x00004000

        /// <summary>
        /// Standard function prototype for MSI's UI handling callback functions.
        /// </summary>
        /// <returns>
        /// IDOK, IDCANCEL, 0, nonzero, etc.: Return value depends upon the 
        /// <c>InstallMessageType</c> type. To determine which buttons to display if in 
        /// full UI mode, use the low-order nibble of the <c>InstallMessageType</c>.
        /// INSTALLMESSAGE_PROGRESS Return zero, nonzero: Zero to cancel the install 
        /// or patching process.
        /// INSTALLMESSAGE_INITIALIZE  Return zero, nonzero: Zero to 
        /// stop the install or patching process.
        /// INSTALLMESSAGE_TERMINATE Return value ignored.
        /// All others     </returns>
        internal delegate int InstallUiHandler
            (
            IntPtr pvContext, // the "user" context value
            uint iMessageType, // message type and displayed control buttons
            [MarshalAs(UnmanagedType.LPWStr)] string szMessage); // the actual message

        /// <summary>
        /// Standard function prototype for MSI's record UI handling callback functions.
        /// </summary>
        /// <returns>
        /// IDOK,  IDCANCEL, 0, nonzero, etc.: Return value depends upon the 
        /// <c>InstallMessageType</c>. To determine which buttons to display if in 
        /// full UI mode, use the low-order nibble of the <c>InstallMessageType</c>.
        /// INSTALLMESSAGE_PROGRESS Return zero, nonzero: 
        /// Zero to cancel the install or patching process.
        /// INSTALLMESSAGE_INITIALIZE Return zero, nonzero: 
        /// Zero to stop the install or patching process.
        /// INSTALLMESSAGE_TERMINATE Return value ignored.
        /// All others     </returns>    
        internal delegate int InstallUiHandlerRecord
            (
            IntPtr pvContext, // the "user" context value, specified in MsiSetExternalUI
            uint iMessageType, // message type and displayed control buttons
            UIntPtr hRecord);   // handle to the record containing the message information

        /// <summary>
        /// This function displays a message box. It sets the per thread GUI Language 
        /// based on the module or resource language ID before displaying any text, 
        /// thus providing language specific message boxes in installation packages.
        /// </summary>
        /// <returns><c>0</c> on failure</returns>
        [DllImport("user32", CharSet = CharSet.Unicode)]
        internal static extern int MessageBoxW(
            IntPtr hWnd, // handle to owner window
            [MarshalAs(UnmanagedType.LPWStr)] string pText, // text in message box
            [MarshalAs(UnmanagedType.LPWStr)] string pCaption, // message box title
            uint uType // message box style
            );

        /// <summary>
        /// The <c>MsiFormatRecord</c> function fills a buffer with the formatted text from a 
        /// given record. Formatting is controlled by using the field 0 of the 
        /// record to supply a template.
        /// </summary>
        /// <param name="hInstall">Handle to the installation provided to a custom action.</param>
        /// <param name="hRecord">Handle to the record to format.</param>
        /// <param name="szResultBuf">
        /// <see cref="IntPtr"/> to a buffer that receives a formatted string. 
        /// If this parameter is <see cref="IntPtr.Zero"/> the required size is returned in pcchResultBuf.
        /// </param>
        /// <param name="pcchResultBuf">
        /// Size of the buffer containing the formatted string. This excludes the 
        /// terminating null character. If the buffer is not large enough, the function 
        /// returns ERROR_MORE_DATA, and pcchResultBuf is set to the required size.
        /// </param>
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiFormatRecordW(
            UIntPtr hInstall, // Installation handle
            UIntPtr hRecord, // Record handle
            IntPtr szResultBuf, // Result buffer pointer
            ref uint pcchResultBuf // Length of result buffer, returned
            );

        /// <summary>
        /// Opens and runs a Windows Installer package, such as a .msi file, with an 
        /// optional list of properties (PROPERTY=Value) to set.
        /// </summary>        
        /// <param name="szPackagePath">Path to the database file or the transform file.</param>
        /// <param name="szCommandLine">Command-line properties</param>
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiInstallProductW(
            [MarshalAs(UnmanagedType.LPWStr)] string szPackagePath,
            [MarshalAs(UnmanagedType.LPWStr)] string szCommandLine);

        /// <summary>
        /// The <c>MsiApplyPatch</c> function is no longer sufficient for applying 
        /// patches to existing installed products. Existing properties remain 
        /// unchanged because they are sequestered in the existing instance, the 
        /// patch does not apply.
        /// </summary>
        /// <param name="szPatchPackage">Patch database path.</param>
        /// <param name="szInstallPackage">Base-line package path.</param>
        /// <param name="eInstallType">
        /// One of the INSTALLTYPE_ constants, used to determine which product 
        /// code to use when you are constructing a valid path to a base-line 
        /// package in a subsequent call to MsiApplyPatch to remove the same 
        /// patch. To remove a patch that was applied by administrative installation, 
        /// use the package code of the administrative image as the base-line product.
        /// </param>
        /// <param name="szCommandLine">Command line properties</param>
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiApplyPatchW(
            [MarshalAs(UnmanagedType.LPWStr)]string szPatchPackage,                    
            [MarshalAs(UnmanagedType.LPWStr)]string szInstallPackage,                  
            uint eInstallType,                    
            [MarshalAs(UnmanagedType.LPWStr)] string szCommandLine);

        /// <summary>
        /// Specifies path and file name for log file. To determine whether logging 
        /// is enabled, call the <c>MsiEnableLog</c> before and after the install.
        /// </summary>
        /// <param name="dwLogMode">
        /// Logging mode; could be combination of
        /// INSTALLLOGMODE constants. If logging mode is ZERO and the logfile  parameter 
        /// is not <c>null</c>, the function returns failure.      
        /// </param>
        /// <param name="szLogFile">Pointer to a string value that contains the full path 
        /// to the logging file. </param>        
        /// <param name="dwLogAttributes">Logging attributes (flush each line and append)</param>
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns> 
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiEnableLogW(
            uint dwLogMode,
            [MarshalAs(UnmanagedType.LPWStr)] string szLogFile,
            uint dwLogAttributes);

        /// <summary>
        /// Sets the internal user interface level and optionally the window handle of the user interface.
        /// </summary>
        /// <param name="dwUILevel">User interface level to set</param>        
        /// <param name="phWnd">
        /// Pointer to the window handle of the user interface. If the window handle is null,
        /// the installer will assume a default value for the parent window if parental information is needed.
        ///  If the pointer is null, the current window handle remains unchanged
        /// </param>        
        [DllImport("msi.dll")]
        internal static extern uint MsiSetInternalUI(uint dwUILevel, ref IntPtr phWnd);

        /// <summary>
        /// The <c>MsiRecordGetInteger</c> function returns the value of the specified 
        /// field in a record. If the field does not have an integer value, the 
        /// function returns <c>MSI_NULL_INTEGER</c>. A string field is converted to an 
        /// integer, if possible.
        /// </summary>
        /// <param name="hRecord">Handle to a record.</param>
        /// <param name="field">Index of the field. Field indexes are one-based. 
        /// Field 0 is legal. Field 0 is not accessible through
        /// any other API functions. </param>
         /// <returns>value of field as integer</returns>
        [DllImport("msi.dll")]
        internal static extern int MsiRecordGetInteger(UIntPtr hRecord, uint field);

        /// <summary>
        /// Sets the external user interface handler.
        /// </summary>
        /// <param name="puiHandler">Handler to set.</param>        
        /// <param name="dwMessageFilter">Message types to send to the handler.</param>
        /// <param name="pvContext">
        /// Pointer from the client that is returned without modification in the first 
        /// parameter of the handler. For example, if the handler is a method, this 
        /// parameter might point to the object instance.
        /// </param>
        /// <returns>Pointer to the previous user interface handler.</returns> 
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern InstallUiHandler MsiSetExternalUI(
            [MarshalAs(UnmanagedType.FunctionPtr)] InstallUiHandler puiHandler,
            uint dwMessageFilter,
            IntPtr pvContext);

        /// <summary>
        /// Sets the external user interface handler.
        /// </summary>
        /// <param name="puiHandler">Record handler to set.</param>        
        /// <param name="dwMessageFilter">Message types to send to the handler.</param>
        /// <param name="pvContext">
        /// Pointer from the client that is returned without modification in the first 
        /// parameter of the handler. For example, if the handler is a method, this 
        /// parameter might point to the object instance.
        /// </param>
        /// <param name="ppuiPrevHandler">
        /// Pointer to the address of the internal handler, or default handler, if available. 
        /// If the information is not needed, set this parameter to <c>null</c>.
        /// </param>
        /// <returns> Pointer to the previous user interface handler, or <c>null</c>(windows SDK) 
        /// if no previous handler was in use.</returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern InstallUiHandler MsiSetExternalUIRecord(
            [MarshalAs(UnmanagedType.FunctionPtr)] InstallUiHandlerRecord puiHandler,
            uint dwMessageFilter,
            IntPtr pvContext,
            ref IntPtr ppuiPrevHandler);

        /// <summary>
        /// Denotes that a function succeeded. By convention, all functions in the 
        /// MSI API set return the value ERROR_SUCCESS (0) if they succeed and a 
        /// nonzero value if they fail.
        /// </summary>                
        public static readonly uint ERROR_SUCCESS = 0;
        
        /// <summary>
        /// The installation was canceled by the user. 
        /// </summary>
        public static readonly uint ERROR_INSTALL_USEREXIT = 1602;

        /// <summary>
        /// A reboot is required to complete the install. 
        /// <para>
        /// This code is also returned when the system is configured to always reboot 
        /// after a successful installation.
        /// </para>
        /// </summary>
        public static readonly uint ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        /// <summary>
        /// <see cref="InstallProgress"/> changed event.
        /// </summary>
        public event InstallProgressDelegate InstallProgressChanged;

        /// <summary>
        /// Member variable instance of <see cref="InstallProgress"/> type
        /// </summary>
        private InstallProgress _progress;
        private int _progressTotal;
        private int _totalTicks;
        private int _ticksPerMessage;
        private bool _enableActionData;
        private bool _forwardProgress;
        private bool _cancelled;
        private bool _wait;
        private InstallUiHandlerRecord _progressHandler;
        private Regex _messageFormat;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MsiWrapper()
        {
            _progress = new InstallProgress();
            // The delegate is kept in a field so the garbage collector cannot reclaim it while
            // native code still holds the callback pointer handed over in SetInternalUI.
            _progressHandler = MsiUiHandler;
            // Matches the formatted progress record. Fields 3 and 4 are optional, so a record with
            // only two fields still parses.
            _messageFormat = new Regex(@"1: (\d+) 2: (\d+)(?: 3: (\d+))?(?: 4: (\d+))?", RegexOptions.Compiled);

        }

        /// <summary>
        /// Enable Logging
        /// </summary>
        /// <param name="logFilePath">Full path to the log file.</param>        
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns> 
        public uint EnableLogging(string logFilePath)
        {
            // Only the verbose flag is passed, so the log gets verbose output with the default
            // attributes.
            return MsiEnableLogW(INSTALLLOGMODE_VERBOSE, logFilePath, 0);
        }

        /// <summary>
        /// Disable Logging
        /// </summary>        
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns> 
        public uint DisableLogging()
        {
            // A mode of zero with no file name turns installer logging off.
            return MsiEnableLogW(0, null, 0);
        }

        /// <summary>
        /// Clears any earlier cancel first, because the flag would otherwise abort this install on
        /// its first message.
        /// </summary>
        public uint InstallProduct(string path, string parameters)
        {
            _cancelled = false;
            return MsiInstallProductW(path, parameters);
        }

        public uint ApplyPatch(string path, string parameters)
        {
            _cancelled = false;
            // With no base package given, the installer finds the installed products the patch
            // applies to.
            return MsiApplyPatchW(path, null, INSTALLTYPE_DEFAULT, parameters);
        }

        /// <summary>
        /// Clears the pause as well as setting the flag, so a handler spinning in its wait loop
        /// gets out and returns IDCANCEL.
        /// </summary>
        public void Cancel()
        {
            _wait = false;
            _cancelled = true;
        }

        /// <summary>
        /// Pauses the installer by making the handler spin on this flag until Resume or Cancel. The
        /// calling thread must not be the installer's thread.
        /// </summary>
        public void Wait()
        {
            _wait = true;
        }

        public void Resume()
        {
            _wait = false;
        }

        /// <summary>
        /// Must run before InstallProduct or ApplyPatch. It hides the installer's own UI and sends
        /// the listed message types to MsiUiHandler instead.
        /// </summary>
        public void SetInternalUI()
        {
            var wnd = new IntPtr();
            MsiSetInternalUI(INSTALLUILEVEL_NONE | INSTALLUILEVEL_SOURCERESONLY, ref wnd);

            // Set an external handler for all messages except files in use
            var prevHandler = new IntPtr();
            MsiSetExternalUIRecord(_progressHandler,
                INSTALLLOGMODE_FATALEXIT | INSTALLLOGMODE_ERROR | INSTALLLOGMODE_WARNING | INSTALLLOGMODE_USER |
                INSTALLLOGMODE_INFO | INSTALLLOGMODE_RESOLVESOURCE | INSTALLLOGMODE_OUTOFDISKSPACE |
                INSTALLLOGMODE_ACTIONSTART | INSTALLLOGMODE_ACTIONDATA | INSTALLLOGMODE_PROGRESS |
                INSTALLLOGMODE_COMMONDATA | INSTALLLOGMODE_INITIALIZE | INSTALLLOGMODE_TERMINATE |
                INSTALLLOGMODE_SHOWDIALOG,
                new IntPtr(), ref prevHandler);
        }

        /// <summary>
        /// Runs on the installer's thread for every message type registered in SetInternalUI, so
        /// pausing or cancelling takes effect only when the next message arrives. The return value
        /// steers the installer: IDCANCEL stops it, IDOK lets it go on, and zero means the handler
        /// did not deal with the message.
        /// </summary>
        private int MsiUiHandler(IntPtr pvContext,
            uint iMessageType,
            UIntPtr hRecord)
        {
            while (_wait);

            if (_cancelled)
            {
                return IDCANCEL;
            }
            // The top byte is the message type; the low bits carry the button and icon flags for a
            // message box, passed on unchanged to MessageBoxW below.
            var messageType = 0xFF000000 & iMessageType;
            var messageIcon = 0x00FFFFFF & iMessageType;

            switch (messageType)
            {
                case INSTALLMESSAGE_FATALEXIT:
                case INSTALLMESSAGE_ERROR:
                case INSTALLMESSAGE_WARNING:
                case INSTALLMESSAGE_USER:
                    int err = MsiRecordGetInteger(hRecord, 1);
                    // These error numbers are answered with No so the installer gets no retry
                    // prompt and the user is not asked.
                    if (err == 1703 || err == 1732) //suppress retry dialog
                    {
                        return IDNO;
                    }
                    // This error is accepted with OK and is never shown to the user.
                    if (err == 1610)
                    {
                        return IDOK;
                    }
                    var msg = "";
                    // If the record cannot be formatted, nothing is shown and the handler falls
                    // through to return zero.
                    if (MsiFormatRecordW(UIntPtr.Zero, hRecord, out msg) != ERROR_SUCCESS) break;
                    // With no owner window, the box is not tied to any form. The button the user
                    // clicks becomes the installer's answer.
                    var result = MessageBoxW(IntPtr.Zero, msg, Application.ProductName, messageIcon);
                    Logger.Log.Info("User received message from Windows Installer: " + msg);
                    Logger.Log.Info("User responded with: " + result);
                    return result;
                case INSTALLMESSAGE_FILESINUSE:
                    // Zero leaves files-in-use and source resolution to the installer, which has
                    // no UI of its own at this level.
                    return 0;
                case INSTALLMESSAGE_RESOLVESOURCE:
                    return 0;
                case INSTALLMESSAGE_OUTOFDISKSPACE:
                    return IDOK;
                case INSTALLMESSAGE_ACTIONSTART:
                    return IDOK;
                case INSTALLMESSAGE_ACTIONDATA:
                    // Action data moves the bar only after a progress message of type 1 has set a
                    // step size, and only once a total is known; a zero total would divide by
                    // zero.
                    if (_enableActionData && _totalTicks != 0)
                    {
                        _progressTotal += _ticksPerMessage;
                        // Percent is computed in double and then truncated. For example, 250 of
                        // 1000 ticks gives 25.
                        var fProgress = 100.0 * (_progressTotal / (double)_totalTicks);
                        _progress.Progress = (int)fProgress;
                        if (InstallProgressChanged != null)
                        {
                            InstallProgressChanged(_progress);
                        }
                    }
                    return IDOK;
                case INSTALLMESSAGE_PROGRESS:
                    var message = "";
                    // Progress records format as "1: a 2: b 3: c 4: d". Field 1 selects the
                    // subtype, 0 reset, 1 step size or 2 increment, and the other fields carry its
                    // numbers.
                    if (MsiFormatRecordW(UIntPtr.Zero, hRecord, out message) == ERROR_SUCCESS)
                    {
                        // This starting array is always replaced, because the out parameter
                        // assigns a new one.
                        var progress = new[] { 0, 0, 0, 0 };
                        if (ParseProgressString(message, out progress))
                        {
                            switch (progress[0])
                            {
                                case 0: //reset progress
                                    _progress.Progress = 0;
                                    _totalTicks = progress[1];
                                    _progressTotal = 0;
                                    // A third field of zero means the bar runs forward. Any other
                                    // value means ticks are subtracted from the total.
                                    _forwardProgress = progress[2] == 0;
                                    break;
                                case 1: //md
                                    // A nonzero third field turns on a fixed step of the second
                                    // field's ticks for each action data message. A zero third
                                    // field turns it off.
                                    if (progress[2] != 0)
                                    {
                                        _ticksPerMessage = progress[1];
                                        _enableActionData = true;
                                    }
                                    else
                                    {
                                        _enableActionData = false;
                                    }
                                    break;
                                case 2: //fwd/bck
                                    if (_totalTicks != 0)
                                    {
                                        if (_forwardProgress)
                                        {
                                            _progressTotal += progress[1];
                                        }
                                        else
                                        {
                                            // When running backward, the total is clamped at zero
                                            // so the percentage never goes below zero.
                                            if (_progressTotal - progress[1] > 0)
                                            {
                                                _progressTotal -= progress[1];
                                            }
                                            else
                                            {
                                                _progressTotal = 0;
                                            }

                                        }
                                        var fProgress = 100.0 * (_progressTotal / (double)_totalTicks);
                                        _progress.Progress = (int)fProgress;
                                    }
                                    break;
                            }
                        }
                    }
                    // Subscribers are notified for every progress message, even one that failed to
                    // parse, so they can get the same percentage again.
                    if (InstallProgressChanged != null)
                    {
                        InstallProgressChanged(_progress);
                    }
                    return IDOK;
                //field 1 is the type
                case INSTALLMESSAGE_COMMONDATA:
                    return IDOK;
                case INSTALLMESSAGE_INITIALIZE:
                    return IDOK;
                case INSTALLMESSAGE_TERMINATE:
                    return IDOK;
                case INSTALLMESSAGE_SHOWDIALOG:
                    return IDOK;
            }
            // Message types not listed here get zero, meaning unhandled.
            return 0;
        }


        /// <summary>
        /// Always returns a four-slot array. Groups 3 and 4 are optional, so when they are missing,
        /// or a value does not fit in an int, the slot stays 0. Returns false when the text does
        /// not match, and the array is then all zeros.
        /// </summary>
        private bool ParseProgressString(string message, out int[] field)
        {
            field = new[] { 0, 0, 0, 0 };
            if (_messageFormat.IsMatch(message))
            {
                var matches = _messageFormat.Match(message);
                // The loop starts at 1 because group 0 is the whole match. Capture group i fills
                // slot i-1.
                for (var i = 1; i < matches.Groups.Count; i++)
                {
                    int theValue;
                    if (Int32.TryParse(matches.Groups[i].Value, out theValue))
                    {
                        field[i - 1] = theValue;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats a record into a string based on the formatting information contained in field 0.
        /// </summary>
        /// <param name="hRecord">Handle to the record to format.</param>
        /// <param name="szValueBuf">
        /// Buffer containing the formatted string. 
        /// If this is <c>null</c> in parameter, szValueBuf is returned.
        /// </param>
        /// <returns>
        /// If successful, returns <c>ERROR_SUCCESS</c>.
        /// </returns>
        /// <remarks>
        /// The MsiFormatRecord function fills a buffer with the formatted text from a given record. 
        /// Formatting is controlled by using the field 0 of the record to supply a template.
        /// </remarks>
        internal static uint MsiFormatRecordW(UIntPtr hInstall, UIntPtr hRecord, out string szValueBuf)
        {
            // The buffer holds 1024 characters. If a longer message makes the call fail with a
            // nonzero code, it is treated as unformatted and the caller skips it.
            var pcchValueBuf = (1024u);
            var szBuffer = new string(' ', (int)pcchValueBuf);
            // A BSTR is used only as writable native memory sized for the buffer. The spaces put
            // in it are overwritten by the formatted text.
            var pnBuffer = Marshal.StringToBSTR(szBuffer);
            var result = MsiFormatRecordW(hInstall, hRecord, pnBuffer, ref pcchValueBuf);
            if (result == ERROR_SUCCESS)
            {
                szValueBuf = (Marshal.PtrToStringUni(pnBuffer));
            }
            else
            {
                szValueBuf = null;
            }
            // The native buffer is freed on both paths, after the managed string has been copied
            // out.
            Marshal.FreeBSTR(pnBuffer);
            pnBuffer = IntPtr.Zero;
            return result;
        }
    
    }
}
