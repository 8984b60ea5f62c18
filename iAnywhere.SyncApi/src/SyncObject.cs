using System;
using System.Runtime.InteropServices;
// Registry key accessing
using Microsoft.Win32;
// Path and file name utility class
using System.Reflection;       
// XCPCSyncConfig.DLL DLL import
using NorriRix;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// The SyncObject is the main entry point to the Sync API.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISyncObject))]
	public sealed class SyncObject : ISyncObject
	{
		/// <summary>
		/// Singleton instantiation of SyncObject.
		/// </summary>
		static readonly SyncObject _instance = new SyncObject();

		/// <summary>
        /// Next filterable field.
        /// </summary>
        private int _filterableFieldIndex = -1;

        /// <summary>
		/// List of filterable fields.
		/// </summary>
		private List<FilterField> _filterableFields;

		/// <summary>
		/// Local data path.
		/// </summary>
		private String _userSpaceFolderPath = String.Empty;
        private const string subpathData = @"Data\";
        private const string subpathTranslators = @"Translators\";

		/// <summary>
        /// Library internal engine event listener.
		/// </summary>
		internal EngineEventListener _engineEventListener;

		/// <summary>
		/// Engine registration. Also used to create user space data and log folders.
		/// </summary>
		private EngineRegistration _engineReg;

		/// <summary>
        /// Engine event source used to attach/detach the library internal event listener.
		/// </summary>
		internal FireMessageToUI _fireMessageToUI;

		/// <summary>
		/// Profiles container.
		/// </summary>
		private IRProfiles2 _profiles;

		/// <summary>
		/// Sync error and diagnostics logger.
		/// </summary>
		private SyncLog _syncLog;

		/// <summary>
		/// Status Info information
		/// </summary>
		private IRStatusWndInfo _statusInfoWnd;

		/// <summary>
        /// Status window
        /// </summary>
		internal StatusWnd _statusWindow;

		/// <summary>
		/// Async dispatcher
		/// </summary>
		internal Dispatcher _asyncDispatcher;

		/// <summary>
        /// Sync engine control
		/// </summary>
        private IRSyncEngine2 _syncEngine;

        /// <summary>
		/// Translators list container and controller.
		/// </summary>
		private TranslatorList _translatorList;

		// MAC key value for OEM
		private const string CNST_OEMID_PATH = @"SOFTWARE\Extended Systems\XTNDConnect PC.OEM\Identity Map";

		/// <summary>
		/// Engine interface manager for Sync API.
		/// </summary>
		internal XCPCSync3 _xcSyncEngine;

		/// <summary>
		/// PIM data items for trial evaluation version.
		/// </summary>
		private List<SyncItem> _syncItems;

		private string _productOEMId = String.Empty;

		/// <summary>
		/// Sync Engine Registry path.
		/// </summary>
		private string _engineRegistryPath = String.Empty;

        /// <summary>
        /// Sync UI Registry path.
        /// </summary>
        private string _uiRegistryPath = String.Empty;

		/// <summary>
		/// Path to common files.
		/// </summary>
		internal string _commonFilesEnginePath = String.Empty;

		/// <summary>
        /// Preferences container and controller.
		/// </summary>
		private PreferencesManager _preferencesManager;

		/// <summary>
        /// Conflict list container and controller.
		/// </summary>
		private SyncActions.ConflictList _conflictList;

		/// <summary>
		/// Eval version flag.
		/// </summary>
		private bool _isEvalVersion;

		/// <summary>
        /// Engine current profile.
		/// </summary>
		internal IRProfile4 _currentEngineProfile;

		/// <summary>
		/// Sync API initialization status.
		/// </summary>
        internal bool _syncApiInitialized;

		/// <summary>
		/// Indicates the manner in which the Sync API is invoked.
		/// </summary>
		internal SyncApiUserType _syncApiUserType;

		#region Native methods
		[DllImport("KERNEL32.DLL", EntryPoint = "OpenEvent", CharSet = CharSet.Auto)]
		private static extern IntPtr OpenEvent(uint dwDesiredAccess, bool bInheritHandle, string lpName);

		[DllImport("KERNEL32.DLL", EntryPoint = "SetEvent")]
		private static extern bool SetEvent(IntPtr hEvent);

		[DllImport("KERNEL32.DLL", EntryPoint = "CloseHandle")]
		private static extern bool CloseHandle(IntPtr hEvent);
		#endregion // Native methods

		#region Singleton Utility


		// Explicit static constructor to tell C# compiler
		// not to mark type as beforefieldinit
		static SyncObject()
		{
		}

		/// <summary>
		/// Private constructor.
		/// </summary>
		private SyncObject()
		{
		}

		/// <summary>
		/// Gets an instance of the SyncObject.
		/// </summary>
		public static SyncObject Instance
		{
			get
			{
				return _instance;
			}
		}
		#endregion // Singleton

		/// <summary>
		/// Gets the type of this Sync API build.
		/// </summary>
		public SyncAPIType APIType
		{
			get
			{
				return SyncAPIType.Source;
			}
		}

		/// <summary>
		/// Gets the sync engine control.
		/// </summary>
		internal IRSyncEngine2 SyncEngine
		{
			get
			{
				return _syncEngine;
			}
		}

		/// <summary>
		/// Builds a stack trace of the caller in debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void DebugPrintTrace()
		{
			StackTrace stackTrace = new StackTrace(true);
			stackTrace.GetFrame(1);
		}

		/// <summary>
		/// Returns whether this is the evaluation version.
		/// </summary>
		/// <returns>True for the evaluation version, otherwise false.</returns>
		public bool IsEvalVersion()
		{
			return _isEvalVersion;
		}

		#region Initialization and uninitilization
		/// <summary>
		/// Initialize the engine.
		/// </summary>
		/// <remarks>
		/// 	Window communication is done automatically in the Sync API when the engine is initialized.
		/// 	Without initialization, you cannot perform any other actions.  We recommend that the synchronization 
		/// 	be performed in a separate thread.  If the target platform is a Compact Framework target, then
		/// 	synchronization must be performed in a separate thread so that this thread can successfully pump a message loop.
		/// </remarks>
		/// <param name="languageCode">
		/// Specifies the language to be used in log and error messages (use language codes like; "en-us").
		/// You can also use this method to switch the language returned in messages to what would be returned
		/// when using a different P2P install language code. When a language code is not specified, the default language code
		/// will be the value found in the language code entry in the Registry at HKLM/SW/PCSync/PocketC20_2/Engine/LanguageCode
		/// or in the Pool.exe.config file. If neither are available, English will be used.
		/// </param>
		/// <param name="parentForm">
		/// It is important for .NET targets to provide a valid parent window handle so that the Sync API can intercept 
		/// messages from the Engine. This Window Separation strategy allows .NET WinForm applications to implement statusbar 
		/// animation and other GUI features that do not require direct feedback from the Engine. If it is not important for the 
		/// parent process not to block during synchronous calls to SyncObject methods, then you can safely leave parentForm empty.
		/// </param>
		/// <returns>
		/// Returns "0" if success or sets SyncAPI.Error.Code and SyncAPI.Error.Text.
		/// </returns>
		[ComVisible(true)]
		public int InitializeEngine(string languageCode, object parentForm)
		{
			SyncAPI.Error.ClearError();

			if (InitializeOEMIdDependentMembers() != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			if (InitializeUserSpaceDataAndLogFolders() != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			if (CreateEngineInstance() != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			if (EnableLogging(languageCode) != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			if (InitializeUserSpaceFiles() != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			if (PerformPostUpgradeActions(_commonFilesEnginePath, _userSpaceFolderPath) != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Only engine and COM calls from here on are wrapped in try. The earlier steps report
			// their failures through return codes that already set SyncAPI.Error.
			try
			{
				// Initialize the Engine
				_xcSyncEngine.Login();

				_xcSyncEngine.RegisterTranslators();

				_syncEngine = _xcSyncEngine.SyncEngine2;

				_xcSyncEngine.ClientDisplayName = GetDisplayName();

				// Determine whether API is used in MFC C++, WinForms C#, or WPF C#.
				_syncApiUserType = DetectFrontEndType();
				
				// The log header is written only after EnableLogging has created _syncLog and the
				// preferences manager exists. Every SyncLog.Log call in AddLogHeader depends on
				// that.
				AddLogHeader();

				// Set Map files
				// Map constants file defines constants used in the mapping rules. For example MapRules.txt is such a file for PC/SQL and other translators who involve in mapping but do not have own mapping file.
				_syncEngine.DefMapConstantsFile = _commonFilesEnginePath + @"Data\Mapconst.txt";

				// Map rules file defines mapping rules between fields of two apps. Ex. a PDA mapping rule file is named Pocket PC.txt, Palm.txt, etc.
				_syncEngine.DefMapRulesFile = _commonFilesEnginePath + @"Data\MapRules.txt";

				// Open the engine.
				_syncEngine.Open();

				IRTranslators translators = _xcSyncEngine.Translators;
				// The product-required translator type is passed both to the translator cache and
				// to the global default values, so both see the same type.
				int TransType = _xcSyncEngine.ProductRequiredTranslatorType;

				// Create the translator cache.
				_translatorList = new TranslatorList(translators, _engineRegistryPath, TransType, _syncEngine);

				// Initialize some collection members.
				Translator DefaultTrans = _translatorList.GetDefaultTranslator();
				// GetDefaultTranslator is used without a null check. Initialization assumes the
				// translator list always has a default translator.
				SyncAPI.GlobalProvider.InitializeDefaultTranslatorValues(TransType, 
					DefaultTrans.GetDisplayName(), DefaultTrans.SupportsPhotoSync());

				// get status window and related information
				_statusWindow = _xcSyncEngine.StatusWindow;
				_statusInfoWnd = (IRStatusWndInfo)_statusWindow;

				// get the fire message interface pointer (for attaching and detaching event listener)
				_fireMessageToUI = _syncEngine.FireMessageToUI;

				//determine front end type so proper calls to the engine can be made (since there are two cp_library interfaces, and event listener should be attached
				//to main thread.

				// Check if the object is of form System.Windows.Window or some class derived from it.
				// A null parentForm falls into the WPF branch. Both window handles are then set to 0,
				// and the listener is created without a form. (The WPF types are reached only through
				// IsWpfWindow/WpfWindowHandle, so a host without WPF can start the engine.)
				if (parentForm == null || IsWpfWindow(parentForm))
				{
					if (parentForm != null)
					{
						// The HWND is truncated to int, which is the type the COM properties take.
						// WindowInteropHelper returns IntPtr.Zero if the WPF window has not been
						// shown yet.
						_xcSyncEngine.ClientWnd = WpfWindowHandle(parentForm);
						_statusInfoWnd.StatusWindowHandle = WpfWindowHandle(parentForm);
					}
					else
					{
						_xcSyncEngine.ClientWnd = 0;
						_statusInfoWnd.StatusWindowHandle = 0;
					}
					_engineEventListener = new EngineEventListener();
				}
				else
				{
					// Any non-null object that is not a WPF Window is cast to a WinForms Form. Any
					// other type makes this cast throw, and the catch below turns that into an
					// error code.
					System.Windows.Forms.Form windowsFormsForm = (System.Windows.Forms.Form)parentForm;
					// Reading Form.Handle forces creation of the window handle if it does not
					// exist yet.
					_xcSyncEngine.ClientWnd = (int)windowsFormsForm.Handle;
					_statusInfoWnd.StatusWindowHandle = (int)windowsFormsForm.Handle;
					_engineEventListener = new EngineEventListener(windowsFormsForm);
				}

				// Get the profile object.
				_profiles = (IRProfiles2)((IRUser)_xcSyncEngine.CurrentUser).Profiles;

				// No sync session is in progress yet.
				SyncAPI.Manager.SyncInProgress = false;

				// If there are no profiles, we need to create and initialize the first one here.
				if (_profiles.Count == 0)
				{
					if (CreateProfile("") != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}
				}
				else
				{
					// If there are profiles, we need to figure out which one was last active and 
					// initialize the _profiles profile member and _currentEngineProfile object.
					if (InitializeActiveProfileAndCOMmember() != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}
				}

				// Clean up Palm noautod.tkt if necessary
				if (null != _translatorList.GetTranslatorByName("Palm OS"))
				{
					String noautodTktPath = GetUserDataPath();
					if (0 < noautodTktPath.Length)
					{
						noautodTktPath += "\\Data\\noautod.tkt";
						// FileMode.Create truncates any existing file. The file always ends up
						// holding exactly the 4-byte int written below.
						FileStream fs = new FileStream(noautodTktPath, FileMode.Create);
						BinaryWriter w = new BinaryWriter(fs);
						w.Write(0xff00);
						w.Close();
						fs.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// The function should return the same failure code without throwing a COM exception.
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "InitializeEngine: Unexpected exception!");
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			} 

			// The flag is set only after every step has succeeded. An early return leaves it
			// false, so UnInitializeEngine will skip releasing partially created objects.
			_syncApiInitialized = true;
			return SyncAPIErrors.SUCCESS;
		}

		#region Initialization Private Properties

		/// <summary>
		/// Initializes OEM id dependant members 
		///		_commonFilesEnginePath
		///		_engineRegistryPath
		///		_uiRegistryPath
		///		_syncLog
		/// </summary>
		/// <returns>SyncAPIErrors.SUCCESS if successfull. Otherwise, an error code and error text in SyncAPI.Error.</returns>
		private int InitializeOEMIdDependentMembers()
		{
			// Get the OemId to determine the registry path.
			string ExePath = Assembly.GetExecutingAssembly().Location;
			string FilePath = ExePath.Substring(0, ExePath.LastIndexOf("\\") + 1);
			RegistryKey key = Registry.LocalMachine.OpenSubKey(CNST_OEMID_PATH);
			if (key != null)
			{
				// The cast assumes a string value. A missing value yields null, which the
				// IsNullOrEmpty check below rejects.
				_productOEMId = (String)key.GetValue(FilePath);
			}
			else
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeEngineInvalidIdentityMap,
					"The identity map is invalid. The engine is not initialized");
			}

			if (String.IsNullOrEmpty(_productOEMId))
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeEngineInvalidIdentityMap,
					"_productOEMId is invalid. The engine is not initialized");
			}

			// Both registry paths are keyed by the OEM id, so several OEM installations can
			// coexist under separate keys.
			_engineRegistryPath = @"SOFTWARE\Extended Systems\XCPCSync.OEM\" + _productOEMId;
			_uiRegistryPath = @"SOFTWARE\Extended Systems\XTNDConnect PC.OEM\" + _productOEMId;

			// _syncLog stays null until EnableLogging runs. SyncLog.Log calls made before then go
			// through the property while it returns null.
			_syncLog = null; // log not enabled at this point

			RegistryKey commonFilesEnginePathKey = Registry.LocalMachine.OpenSubKey(_engineRegistryPath);
			if (commonFilesEnginePathKey == null)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(16006,
					"commonFilesEnginePathKey is invalid. The engine is not initialized");
			}

			_commonFilesEnginePath = (String)commonFilesEnginePathKey.GetValue("Path");
			if (String.IsNullOrEmpty(_commonFilesEnginePath))
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(16006,
					"_commonFilesEnginePath is invalid. The engine is not initialized");
			}

			// Get UserSpace folder path
			if (RegistryValueExists(_engineRegistryPath, "UserDataPath"))
			{
				_userSpaceFolderPath = GetCurrentUserRegistryValue(_engineRegistryPath, "UserDataPath");
			}
			else
			{
				// The default layout is <AppData>\XCPCSync.OEM\<OEM id>, with no trailing
				// separator. Later code therefore appends paths beginning with "\".
				_userSpaceFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
					+ @"\XCPCSync.OEM\" + _productOEMId;
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Creates the engine instance in the COM APT.
		/// </summary>
		/// <returns>SyncAPIErrors.SUCCESS if successfull. Otherwise, an error code and error text in SyncAPI.Error.</returns>
		private int CreateEngineInstance()
		{
			// CreateInstance() requires the current thread to be an STA thread.
			try
			{
				// COM activation of the engine is required to happen on an STA thread. Any other
				// apartment state is reported as error 16011 before any COM object is created.
				if (ApartmentState.STA != Thread.CurrentThread.GetApartmentState())
				{
					return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ThreadMustBeMta,
						SyncApiStrings.ERR_ThreadMustBeMta);
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ThreadMustBeMta,
					ex.Message);
			}

			try
			{
				string ProductSyncClass = "XTNDConnect.PCSync3." + _productOEMId;// class name

				// The ProgID includes the OEM id, so each OEM registers its own engine class. Null
				// means the class is not registered on this machine.
				Type pcSyncType;
				try
				{
					pcSyncType = System.Type.GetTypeFromProgID(ProductSyncClass);
				}
				catch (NotImplementedException)
				{
					// A runtime without COM activation (Mono) has no registered class.
					pcSyncType = null;
				}
				// Where it is not registered, a managed engine (the stand-in, assembly PCSyncEngine) is found by the
				// ProgID as type name.
				pcSyncType = pcSyncType ?? System.Type.GetType(ProductSyncClass + ", PCSyncEngine");

				if (pcSyncType == null)
				{
					return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_EngineInitializationFailed,
						"GetTypeFromProgID failure. The engine is not initialized.");
				}

				// COM style instatiation
				_xcSyncEngine = (XCPCSync3)System.Activator.CreateInstance(pcSyncType);

				if (_xcSyncEngine == null)
				{
					return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ActivatorCreateInstanceFailed,
						"ActivatorCreateInstance failure. The engine is not initialized.");
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ActivatorCreateInstanceFailed, ex.Message);
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Enables the logging.
		/// </summary>
		/// <param name="languageCode">Language code used in log file.</param>
		/// <returns></returns>
		private int EnableLogging(string languageCode)
		{
			try
			{
				// InitializeUserData must run before SyncLog is built, because the log is
				// constructed over the same engine object and the preferences manager.
				_xcSyncEngine.InitializeUserData(languageCode);
				_syncLog = new iAnywhere.SyncApi.General.SyncLog(_xcSyncEngine, this.GetPreferencesManager());
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
			return SyncAPIErrors.SUCCESS;
		}

 		/// <summary>
		/// Creates and initializes needed user space data and log files if needed.
		/// </summary>
		/// <remarks>
		/// Copies all common data files (if not already available) to user space data folder
		/// </remarks>
		/// <returns>SyncAPIErrors.SUCCESS if successfull. Otherwise, an error code and error text in SyncAPI.Error.</returns>
		private int InitializeUserSpaceDataAndLogFolders()
		{
			try
			{
				// The data and log folders are created, and common data files copied, under the
				// path chosen before any upgrade move. MoveUserSpaceFoldersIfNeeded may then
				// relocate the whole tree.
				_engineReg = new EngineRegistration(_productOEMId);

				// Create user space folders if needed
				_engineReg.CreateUserFolder("Data", _userSpaceFolderPath);
				_engineReg.CreateUserFolder("Log", _userSpaceFolderPath);

				// Copy data files from common files folder to user space folder
				_engineReg.CopyDataToUserFolder("Data", _commonFilesEnginePath, _userSpaceFolderPath);

				// Any pending user data path change is applied here, before the engine is created.
				// All later steps then use the final _userSpaceFolderPath.
				return MoveUserSpaceFoldersIfNeeded();
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeUserSpace, ex.Message);
			}
		}
		#endregion

		/// <summary>
		/// Copies all of the TransConfig.xml files from the Common Files to the User Space folder.
		/// </summary>
		/// <returns></returns>
		private int InitializeUserSpaceFiles()
		{
			// Create needed user space directories, we don't need reference to them so we allow
			// them to be garbage collected
            if (CreateUserDirectory(_userSpaceFolderPath + @"\Mapping") != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

            string userSpaceTranslatorsFolder = _userSpaceFolderPath + @"\Translators";
			if (CreateUserDirectory(userSpaceTranslatorsFolder) != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			string[] commonFilesFolders;
			try
			{
                // Each subfolder of the common Translators folder is treated as one translator.
                // Its TransConfig.xml is mirrored into a folder of the same name under user space.
                commonFilesFolders = Directory.GetDirectories(_commonFilesEnginePath + subpathTranslators);
			}
			catch (Exception ex)
			{
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "CreateUserDirectory() Caught unexpected exception trying to create directory");
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, _commonFilesEnginePath + subpathTranslators);
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, ex.Message);
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeUserSpace, ex.Message);
			}

            int i;
            for (i = 0; i < commonFilesFolders.Length; i++)
            {
                // Only copy TransConfig.xml when it's installed properly
                string commonFilesTransConfigFile = commonFilesFolders[i] + @"\TransConfig.xml";
                // Folders without TransConfig.xml are only logged as a warning and skipped. Only a
                // failed directory creation or file copy aborts initialization.
                if (File.Exists(commonFilesTransConfigFile))
                {
                    string userSpaceTransFolder = userSpaceTranslatorsFolder + @"\" + Path.GetFileName(commonFilesFolders[i]);
                    if (CreateUserDirectory(userSpaceTransFolder) != SyncAPIErrors.SUCCESS)
                    {
                        return SyncAPI.Error.Code;
                    }

                    string userSpaceTransConfigFile = userSpaceTransFolder + @"\TransConfig.xml";
                    // Copy it only if it doesn't exist already (it can't be deleted by ow)
                    if (!File.Exists(userSpaceTransConfigFile))
                    {
                        try
                        {
                            File.Copy(commonFilesTransConfigFile, userSpaceTransConfigFile);
                        }
                        catch (System.Exception ex)
                        {
                            SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "InitializeUserSpaceTransConfigFiles Error: Caught unexpected exception trying to copy file");
                            SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, commonFilesTransConfigFile);
                            SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, userSpaceTransConfigFile);
                            SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, ex.Message);
                            return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeUserSpace, ex.Message);
                        }
                    }
                }
                else
                {
                    SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, commonFilesFolders[i]);
                    SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Warning: InitializeUserSpaceTransConfigFiles() Required TransConfig.xml file missing");
                }
            }

			return SyncAPIErrors.SUCCESS;
		}

        /// <summary>
        /// If the UserDataFolder has been modified by ProductFiles, change the User Space to be
        /// the new folder.
        /// </summary>
		private int MoveUserSpaceFoldersIfNeeded()
		{
			// Check for UserDataPath modification
			string oldPath = "";
			string newPath = "";

			// The key is opened writable because values are set and deleted below. Without write
			// access, SetValue and DeleteValue would throw.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(_engineRegistryPath, true);

			// REG file import may get to this point before release engine does
			// Add in the key appropriate for syncing
			if (key == null)
			{
				// The key may not exist yet for this user, so it is created and then reopened
				// writable. A null after this is reported as error 16007.
				Registry.CurrentUser.CreateSubKey(_engineRegistryPath);
				key = Registry.CurrentUser.OpenSubKey(_engineRegistryPath, true);
			}

			if (key != null)
			{
				// UserDataPath_Mod is the pending target written by SetUserDataPath. A non-empty
				// value means the current user space must move there.
				oldPath = (String)key.GetValue("UserDataPath_Mod", "");
				newPath = (String)key.GetValue("UserDataPath", "");
			}
			else
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeUserSpace,
					"MoveUserSpaceFoldersIfNeeded error: Could not create key in userspace.");
			}

			if (oldPath.Length != 0)
			{
				// The UserDataPath has been modified, so move the userspace folders to the new location
				if (oldPath.Length != 0)
				{
					// Files are copied first and the old tree deleted only afterwards. A failed
					// copy throws before anything is removed, and the caller turns that into
					// 16007.
					CopyDirectory(_userSpaceFolderPath, oldPath);
					deleteDirectoryTree(_userSpaceFolderPath);
				}
			}

			// The registry is written in two cases: after a move, or when no UserDataPath has been
			// recorded yet. Otherwise an existing value is left untouched.
			if (oldPath.Length != 0 || newPath.Length == 0)
			{
				// If UserDataPath has been modified or if UserDataPath has never been set, set the UserDataPath to the newly provided path
				if (oldPath.Length != 0)
				{
					key.SetValue("UserDataPath", oldPath);
					_userSpaceFolderPath = oldPath;
					// The pending value is removed so the move happens only once. Keeping it would
					// repeat the copy and delete on every initialization.
					key.DeleteValue("UserDataPath_Mod");
				}
				else
				{
					key.SetValue("UserDataPath", _userSpaceFolderPath);
				}
				Registry.CurrentUser.Close();
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Copies the directory.
		/// </summary>
		/// <param name="sourcePath">The source path.</param>
		/// <param name="destinationPath">The destination path.</param>
		private static void CopyDirectory(string sourcePath, string destinationPath)
		{
			// A trailing separator is ensured so that names can be appended directly. An empty
			// destinationPath would throw IndexOutOfRangeException here.
			if (destinationPath[destinationPath.Length - 1] !=
				System.IO.Path.DirectorySeparatorChar)
				destinationPath += System.IO.Path.DirectorySeparatorChar;

			if (!System.IO.Directory.Exists(destinationPath))
				System.IO.Directory.CreateDirectory(destinationPath);

			string[] fileSystemEntries = System.IO.Directory.GetFileSystemEntries(sourcePath);

			foreach (string fileSystemEntry in fileSystemEntries)
			{
				if (Directory.Exists(fileSystemEntry))
				{
					CopyDirectory(fileSystemEntry, destinationPath + Path.GetFileName(fileSystemEntry));
				}
				else
				{
					// Read-only and other attributes are cleared on the source before copying.
					// This leaves the old tree deletable by deleteDirectoryTree afterwards.
					File.SetAttributes(fileSystemEntry, FileAttributes.Normal);
					string destinationFile = destinationPath + Path.GetFileName(fileSystemEntry);
					// Allow customers to overwrite a file by preventing replacement.
					// This doesn't affect Data and Log file since there is no existing file in the new location.
					if (!File.Exists(destinationFile))
					{
						File.Copy(fileSystemEntry, destinationFile);
					}
				}
			}
		}

		/// <summary>
		/// Allows for the recursive directory and file deletion of an entire tree.
		/// </summary>
		/// <param name="dirTop">Complete path of the tree to be deleted.</param>
		private static void deleteDirectoryTree(string dirTop)
		{
			// Subdirectories are emptied and removed before the top-level files. Directory.Delete
			// without recursion only succeeds on empty directories.
			string[] dirs = System.IO.Directory.GetDirectories(dirTop);

			string[] files = System.IO.Directory.GetFiles(dirTop);
			// if there are subdirectories, recursively delete them

			if (dirs.Length > 0)
			{
				// delete any files in the subdir prior to directories
				foreach (string dir in dirs)
				{
					string[] subDirSysEntries = System.IO.Directory.GetFileSystemEntries(dir);
					foreach (string subDirSysEntry in subDirSysEntries)
					{
						if (Directory.Exists(subDirSysEntry))
						{
							deleteDirectoryTree(subDirSysEntry);
						}
						else
						{
							File.SetAttributes(subDirSysEntry, FileAttributes.Normal);
							File.Delete(subDirSysEntry);
						}
					}
					// after file deletion give filetable time to flush changes.
					System.Threading.Thread.Sleep(15);
					System.IO.Directory.Delete(dir);
				}
			}

			// delete files in the top directory, if any
			if (files.Length > 0)
			{
				foreach (string file in files)
				{
					// if object is folder make recursive call, if it is regular file, delete it
					if (Directory.Exists(file))
					{
						deleteDirectoryTree(file);
					}
					else
					{
						File.SetAttributes(file, FileAttributes.Normal);
						File.Delete(file);
					}
				}
			}

			// after file deletion give filetable time to flush changes.
			System.Threading.Thread.Sleep(15);

			// finally, delete the top directory along with its contents now that the contents are 
			// verified to be empty
			System.IO.Directory.Delete(dirTop);
		}

		/// <summary>
		/// Uninitilize the sync API.
		/// </summary>
		/// <remarks>
		/// 	Window communication is done automatically in the Sync API when the engine is uninitialized. 
		/// 	If UnInitializeEngine is not called before the calling process closes using this API, then the
		/// 	pool.exe, Data, and Translators processes will remain in memory until UnInitializeEngine is called
		/// 	by any process or Windows is re-booted. It is important for a client application to pair each
		/// 	call to InitializeEngine with a call to UnInitializeEngine in order to make sure resources are
		/// 	released more efficiently.
		/// </remarks>
		/// <returns>
		/// Returns "0" if success or sets SyncAPI.Error.Code and SyncAPI.Error.Text.
		/// </returns>
		public int UnInitializeEngine()
		{
			// Delete the palm noautod.tkt file
			String noautodTktPath = GetUserDataPath();
			if (null != noautodTktPath && 0 < noautodTktPath.Length)
			{
				noautodTktPath += "\\Data\\noautod.tkt";
				if (File.Exists(noautodTktPath))
				{
					File.Delete(noautodTktPath);
				}
			}

			// Without a successful InitializeEngine the COM fields may be null, so the release
			// sequence is skipped. Only the token-file deletion above runs in that case.
			if (_syncApiInitialized)
			{
				// Make sure engine is closed and logged out before releasing objects.
				_syncEngine.Close();
				_xcSyncEngine.Logout();

				_engineReg = null;
				_engineEventListener = null;

				_translatorList.Dispose();
				_translatorList = null;

				_syncLog.Uninitialize();

				// Keep releasing each COM object until its reference count drops to zero
				int count = 0;
				// Each loop calls ReleaseComObject until the runtime callable wrapper's count
				// reaches zero, so every managed reference to the wrapper is dropped at once. Any
				// other field or caller still holding the same wrapper will throw
				// InvalidComObjectException on its next use.
				do
				{
					count = EngineObject.Release(_profiles);
				}
				while (count > 0);
				_profiles = null;

				do
				{
					count = EngineObject.Release(_currentEngineProfile);
				}
				while (count > 0);
				_currentEngineProfile = null;

				do
				{
					count = EngineObject.Release(_fireMessageToUI);
				}
				while (count > 0);
				_fireMessageToUI = null;

				do
				{
					count = EngineObject.Release(_statusInfoWnd);
				}
				while (count > 0);
				_statusInfoWnd = null;

				do
				{
					count = EngineObject.Release(_statusWindow);
				}
				while (count > 0);
				_statusWindow = null;

				do
				{
					count = EngineObject.Release(_xcSyncEngine);
				}
				while (count > 0);
				_xcSyncEngine = null;
			}  // end if API was initialized

			// The flag is cleared even when the engine was never initialized, so a repeated call
			// is harmless. A second call finds the flag false and does nothing more.
			_syncApiInitialized = false;

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Performs a drop and rebuild of the translators.
		/// </summary>
		/// <remarks>Old method. Use SyncObject.ActiveProfile.ResetTranslators() method.</remarks>
		/// <description>
		/// <para>The Catalog can get into an inconsistent state when catastrophic events occur such as computer or application crashes, improper shutdown, or low memory conditions. Try invoking this method whenever a corrupt database file is detected or when you receive error 7306; "Transaction Engine error". This function will check for the existence of the following (number starts with COM_FOLDER_DB type) files in the registered User Data Space and delete it(they) when necessary.</para>
		/// <para>PCSync.cds Schema of Pool which is the database used by the XTND Connect foundation.</para>
		/// <para>Mapsync.cds Schema of mapping data for two objects being synchronized.</para>
		/// <para>MapData.cds Schema of Mapping data for two objects being synchronized.</para>
		/// 
		/// Applications may not free their handles to the objects unless they release all references, including device driver references.
		/// <para>Win32 constants defined in Winerror.h are used to identify data access error codes, SCODE values. The SCODE value will be in the error record. For feedback on data access operations, the caller can refer to these SCODE values.</para>
		/// </description>
		/// <example>
		/// <para>If the Catalog is destroyed, XTND Connect foundation will notice on startup that the database files do not exist and generate new ones. The Engine will then register each of the translators. Since the translators are not synchronizing while Engine initializes, they remain connected to the Engine and available for read-only queries of the Catalog.</para>
		/// <para>Old code:</para>
		/// <code>err = SyncAPI.SyncObject.Instance.ResetTranslators();</code>
		/// <para>New code:</para>
		/// <code>err = SyncAPI.SyncObject.Instance.ActiveProfile.ResetTranslators();</code>
		/// </example>
		public void ResetTranslators()
		{
		}

        /// <summary>
        /// Called by the SyncObject.ActiveProfile object to reset the translators and refresh its data.
        /// </summary>
		internal void ResetTranslatorsInternal()
		{
			try
			{
				// The active profile wrapper is refreshed after the engine rebuilds its
				// translators, so its cached data matches the rebuilt catalog. Errors are recorded
				// in SyncAPI.Error and not thrown.
				_xcSyncEngine.ResetTranslators();
				SyncAPI.ActiveProfile.RefreshProfileObject();
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
		}


		#endregion // Initialize and Unintialize methods

		#region User Space
		/// <summary>
		/// Return the default user path.
		/// </summary>
		/// <remarks>Registry path for use during development: HKCU\Software\Extended Systems\Pool\Local</remarks>
		/// <returns>Returns the default user data path on success. Otherwise, "" with SyncAPI.Error AND the result code set.</returns>
		public string GetUserDataPath()
		{
			return _userSpaceFolderPath;	// Define in InitilizeEngine
		}

		/// <summary>
		/// Determine whether exists in the registry a specific key with a specific name.
		/// </summary>
		/// <param name="regPath">The path of the registry key.</param>
		/// <param name="keyName">The name of the key whose existence is being tested.</param>
		/// <returns></returns>
		private bool RegistryValueExists(string regPath, string keyName)
		{
			string sData = "";
			if (!String.IsNullOrEmpty(regPath) && !String.IsNullOrEmpty(keyName))
			{
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regPath);
				if (regKey != null)
				{
					// A value counts as present only when it is a non-empty string. A non-string
					// value makes this cast throw.
					sData = (String)regKey.GetValue(keyName, "");
				}
			}
			if (sData.Length == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a specific value from a specific registry key.
		/// </summary>
		/// <param name="regPath">The complete path of the registry key.</param>
		/// <param name="keyName">The name of the value to read.</param>
		/// <returns>
		/// Returns the value from the registry on success. 
		/// Otherwise, it returns a blank string.
		/// </returns>
		private string GetCurrentUserRegistryValue(string regPath, string keyName)
		{
			string sData = "";
			if (!String.IsNullOrEmpty(regPath) && !String.IsNullOrEmpty(keyName))
			{
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regPath);
				if (regKey != null)
				{
					sData = (String)regKey.GetValue(keyName);
				}
			}
			return sData;
		}

		/// <summary>
		/// Sets the user data path to a new value and configures the UI to move all user data 
		/// to the new location the next time it is started.
		/// </summary>
		/// <param name="sUserDataPath">
		/// The complete file path to the new user space, including folder names.
		/// </param>
		/// <remarks>
		/// Called from TransSetup to Modify the UserDataPath in the registry.
		/// When a new path is entered in the Folders Dialog, the registry is modified
		/// and the directories are moved on the next sync. At which point calls
		/// <see cref="GetUserDataPath"/> will reveal the new folder path.
		/// </remarks>
		/// <returns>Boolean indicating false if user provided path is not existent.</returns>
		public bool SetUserDataPath(string sUserDataPath)
		{
			// Only the pending value is written here. The actual move happens in
			// MoveUserSpaceFoldersIfNeeded during the next InitializeEngine, and GetUserDataPath
			// keeps the old path until then.
			if (!Directory.Exists(sUserDataPath))
			{
				return false;
			}

			// If the key does not exist, nothing is recorded, yet the method still returns true.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(_engineRegistryPath, true);
			if (key != null)
			{
				key.SetValue("UserDataPath_Mod", sUserDataPath); 
			}

			return true;
		}

		/// <summary>
		/// Sets the user data path to a new value
		/// </summary>
		/// <param name="userDataPath">
		/// The complete file path to the new user space, including folder names.
		/// </param>
		/// <returns>Boolean indicating false if user provided path is not existent.</returns>
		private bool SetUserDataPathRegValue(string userDataPath)
		{
			if (!Directory.Exists(userDataPath))
			{
				return false;
			}

			RegistryKey key = Registry.CurrentUser.OpenSubKey(_engineRegistryPath, true);
			if (key != null)
			{
				key.SetValue("UserDataPath", userDataPath);
			}

			return true;
		}
		#endregion // User Space

		#region Preferences methods
		/// <summary>
		/// Gets the preferences manager container.
		/// </summary>
		/// <returns>Returns the preferences manager container.</returns>
		public PreferencesManager GetPreferencesManager()
		{
			// The manager is created lazily and cached. A failed construction leaves the field
			// null, so the next call tries again.
			if (_preferencesManager == null)
			{
				try
				{
					_preferencesManager = new PreferencesManager();
				}
				catch (Exception ex)
				{
					SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
					_preferencesManager = null;
				}
			}

			return _preferencesManager;
		}
		#endregion // Preferences method

		#region ConfigDataSource methods
		/// <summary>
		/// Returns an encapsulation object for the specified config data source.
		/// </summary>
		/// <param name="nProfileId">The identifier of the profile the config data source is in.</param>
		/// <param name="nContractId">The identifier of the contract the config data source is in.</param>
		/// <param name="nAppId">The identifier of the app the config data source is in.</param>
		/// <returns>
		/// Returns the ConfigDataSourceInfo object for the specified config data source on success, null on error.
		/// </returns>
		internal DataSources.ConfigDataSourceInfo GetSyncObjectConfigDataSourceInfo(
			int nProfileId, int nContractId, int nAppId)
		{
			DataSources.ConfigDataSourceInfo _configDataSource = null;

			try
			{
				_configDataSource = new DataSources.ConfigDataSourceInfo(
					nProfileId, nContractId, nAppId, _syncEngine, this.GetPreferencesManager());
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return _configDataSource;
		}
		/// <summary>
        /// Returns an encapsulation object for the specified config data source.
        /// </summary>
        /// <param name="nProfileId">The identifier of the profile the config data source is in.</param>
        /// <param name="nContractId">The identifier of the contract the config data source is in.</param>
        /// <param name="nAppId">The identifier of the app the config data source is in.</param>
        /// <param name="transName">The name of the translator.</param>
        /// <returns>
        /// Returns the ConfigDataSourceInfo object for the specified config data source on success, null on error.
        /// </returns>
        internal DataSources.ConfigDataSourceInfo GetSyncObjectConfigDataSourceInfo(
			int nProfileId, int nContractId, int nAppId, string transName)
		{
			DataSources.ConfigDataSourceInfo _configDataSource = null;

			try
			{
				_configDataSource = new DataSources.ConfigDataSourceInfo(
					nProfileId, nContractId, nAppId, _syncEngine, this.GetPreferencesManager(), transName);
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return _configDataSource;
		}

		/// <summary>
		/// Returns a string value that corresponds to the given (valid) resource ID.
		/// </summary>
		/// <param name="lAppId">The AppId to retrieve the data from.</param>
		/// <param name="lContractId">The ContractId of the contract to retrieve the data from.</param>
		/// <param name="lProfileId">The ProfileId of the profile to retrieve the data from.</param>
		/// <param name="lTransStrId">The string resource ID.</param>
		/// <returns>
		/// Returns the string that corresponds to the given string resource ID on success, null on error.
		/// </returns>
		public string GetStringValueFromTranslator(int lAppId, int lContractId, int lProfileId, int lTransStrId)
		{
			if (_syncEngine == null)
			{
				string ErrMsg = "GetStringValueFromTranslator - Error: Engine not initialized.";
				LogMessage(ErrMsg);
				SyncAPI.Error.SetAPIErrorWithDescription(16002, ErrMsg);
				return "";
			}

			string translatorString = "";
			int errorId = 0;

			try
			{
				// The second out value is ignored. On exception the error is set and the empty
				// string is returned.
				_syncEngine.GetStringValueFromTranslator(lAppId, lContractId, lProfileId, lTransStrId, ref translatorString, ref errorId);
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return translatorString;
		}
		#endregion // get/set default filter

		#region translator list methods
		/// <summary>
		/// Gets the list of translators registered with the Sync API.
		/// </summary>
		/// <returns>Returns the list of translators if successfull. Otherwise, returns null.</returns>
		public TranslatorList GetTranslatorList()
		{
			if (_translatorList == null)
			{
				return null;
			}
			return _translatorList;
		}

		#endregion // get translator stuff

		#region Profiles
		/// <summary>
		/// Renames the currently active profile with the new user-specified profile name.
		/// </summary>
		/// <param name="profileName">Out new profile name.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		internal int RenameCurrentProfile(string profileName)
		{
			LogFunctionCall("SyncObject::RenameCurrentProfile");

			if (SyncAPI.Manager.SyncInProgress)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_SyncInProgress,
					"Sync in progress");
			}

			// Ensure the new name does not already exist.
			for (int ii = 0; ii < _profiles.Count; ii++)
			{
				IRProfile4 prof = (IRProfile4)_profiles[ii];

				if (prof.IsDeleted() == 0 && profileName == prof.Name)
				{
					return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ProfileNameAlreadyExists,
						"Profile name already exists");
				}
			}

			try
			{
				_currentEngineProfile.Name = profileName;
				_currentEngineProfile.Save();
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			// Refresh the current profile object so that its members will be in sync
			// with the Engine as they should be.
			SyncAPI.ActiveProfile.RefreshProfileObject();

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Create a profile with the specified name.
		/// </summary>
		/// <param name="profileName">Out new profile name.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		/// <example>
		/// <para>Example 1 - An example showing how to create a profile.</para>
		/// <code>
		/// int err = SyncObject.Instance.CreateProfile("Batman");
		/// if (err &lt; 0) { // handle error }</code>
		/// </example>
		public int CreateProfile(string profileName)
		{
			LogFunctionCall("SyncObject::CreateProfile");

			if (SyncAPI.Manager.SyncInProgress)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CreateProfileFailedSyncInProgress,
					"Sync in progress");
			}

			// Cycle through all profiles since there may be holes in the IRProfiles2 container.
			for (int i = 0; i < _profiles.Count; i++)
			{
				IRProfile4 workProfile = (IRProfile4)_profiles[i];

				if (workProfile.IsDeleted() == 0)
				{
					// A non-deleted profile with an empty name is the placeholder created when no
					// profiles existed. The new name is given to it instead of adding a profile.
					if (workProfile.Name.Length == 0)
					{ // It's the default profile that hasn't been set.
						try
						{
							// When _currentEngineProfile is null, the rename is skipped and the
							// following Save throws NullReferenceException, which is reported as
							// an error.
							if (_currentEngineProfile != null)
							{ // Just update the name since this profile already exists.
								_currentEngineProfile.Name = profileName;
							}
							_profiles.ActiveProfile = workProfile.Id;
							_currentEngineProfile.Save();
						}
						catch (Exception ex)
						{
							return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
						}

						// Refresh the current profile object so that its members will be in sync
						// with the Engine as they should be.
						SyncAPI.ActiveProfile.RefreshProfileObject();

						return SyncAPIErrors.SUCCESS;
					}
					if (profileName == workProfile.Name)
					{
						return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ProfileNameAlreadyExists,
							"Profile already exists");
					}
				} // else skip to next profile
			} // for

			try
			{
				// Only when no placeholder exists is a new profile added. It is then made active
				// through SetEngineProfile.
				IRProfile4 prof = (IRProfile4)(_profiles.Add(profileName, (int)IRProfilesConstants.proAddNormalProfile));
				if (this.SetEngineProfile(prof) != SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Creates a profile with the specified name and trying to configure for the given
		/// profile defaults.
		/// </summary>
		/// <param name="profileName">The new profiles name.</param>
		/// <param name="otherTransName">The name of the peer translator to configure the profile with.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		/// <remarks>
		/// The default translator is queried via SyncAPI.Manager.ProductRequiredTranslatorType and 
		/// SyncAPI.Manager.GetProductDefaultTranslatorName() and configured within the profile.
		/// 
		/// Two device translators cannot be in a profile, this will return an error if that is attempted.
		/// </remarks>
		public int CreateProfile(string profileName, string otherTransName)
		{
			return this.CreateProfile(profileName, 
				this._translatorList.GetDefaultTranslator().GetName(), otherTransName);
		}

		/// <summary>
		/// Creates a profile with the specified name and trying to configure for the given
		/// profile defaults of the defaultTransName and otherTransName.
		/// </summary>
		/// <param name="profileName">The new profiles name.</param>
		/// <param name="defaultTransName">The name of the default (or source) of the profile that will sync.</param>
		/// <param name="otherTransName">The name of the peer (or target) translator to configure the profile with.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		public int CreateProfile(string profileName, string defaultTransName, string otherTransName)
		{
			Translator defaultTrans;
			// The exact default translator name reuses the cached default object. Any other name
			// is looked up through the list and may yield null.
			if (defaultTransName.CompareTo(_translatorList.GetDefaultTranslator().GetName()) == 0)
			{
				defaultTrans = _translatorList.GetDefaultTranslator();
			}
			else
			{
				defaultTrans = _translatorList.GetTranslatorByName(defaultTransName);
			}

			if (null == defaultTrans)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CreateProfileDefaultTranslatorNotFound,
					"Specified default translator not found");
			}

			Translator otherTrans = _translatorList.GetTranslatorByName(otherTransName);

			if (null == otherTrans)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CreateProfileOtherTranslatorNotFound,
					"Specified other translator not found");
			}

			try
			{
				// Bit 8 of the translator attribute marks a device translator. A profile must
				// never pair two of them, so this is rejected before any profile is created.
				if ((defaultTrans.GetTransAttribute() & 8L) == 8L && (otherTrans.GetTransAttribute() & 8L) == 8L)
				{
					return SyncAPI.Error.SetAPIErrorWithDescription(
						16014,
						"Two device translators specified, you can only use one device translator per profile");
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			// The profile is created and made active first, so the contracts below are added to
			// _currentEngineProfile, the new profile.
			if (this.CreateProfile(profileName) != SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			try
			{
				// Although we are checking the Product Required translator type value
				// here, it doesn't mean that we wouldn't create a profile for any other 
				// SyncAppType.  We are checking and adding the product required translator
				// contracts because we would only auto add those contracts when a profile
				// is created.
				bool bProfileCompleted = false;
				// One manual contract is added for every app type both translators support. For
				// example, if both support Contacts and Calendar, two contracts are added.
				foreach (SyncAppType appType in System.Enum.GetValues(typeof(SyncAppType)))
				{
					if (defaultTrans.IsAppSupported(appType) &&
						otherTrans.IsAppSupported(appType))
					{
						TranslatorApp defaultTransApp = defaultTrans.GetApp(appType);
						TranslatorApp otherTransApp = otherTrans.GetApp(appType);

						// Add a new contract.
						IRContract3 tmpContract = (IRContract3)(_currentEngineProfile.Contracts).Add(
							defaultTransApp.GetAppID(), otherTransApp.GetAppID(), 
							(int)ContractType.ContractTypeManual, _engineReg.GetMappingFileName(
							defaultTrans.GetTranType(), (int)appType, otherTrans.GetTranType(), (int)appType, 
							GetUserDataPath()));

						tmpContract.SyncAppType = (int)appType;

						// Photo sync is enabled only for Contacts, and only when both sides
						// support it.
						if (appType == SyncAppType.Contacts &&
							defaultTrans.SupportsPhotoSync() && 
							otherTrans.SupportsPhotoSync())
						{
							tmpContract.PhotoSync = (int)YesNoType.YES;
						}

						bProfileCompleted = true;
					} // if both translators support the app
				} // foreach app type

				// If no app type is shared, the profile still exists but has no contracts, is not
				// saved here and has no device assigned.
				if (bProfileCompleted)
				{
					// Automatically sets the DataSourceId for the profile from the first
					// connected device.
					SetDeviceIfConnected(defaultTrans, otherTrans);

					// Save the engine setting changes.
					_currentEngineProfile.Save();

					// Refresh the current profile object so that its members will be in sync
					// with the Engine as they should be.
					SyncAPI.ActiveProfile.RefreshProfileObject();
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Adds a single contract of the specified type to the current profile.
		/// Utility function to streamline work in manual profile contract mappings.
		/// *** NOTE *** - It is not necessary to call Profile.Save() after calling this method.
		/// </summary>
		/// <remarks>
		/// Remarks:
		/// For adding a Contract to the CURRENT profile, this provide an easy way to add appropriate
		/// Contracts with the specified profile through the API. For Contract types other that
		/// Contacts a DefaultFilter is created also.
		/// 
		/// The default trans is queried via SyncAPI.Manager.GetProductDefaultTranslatorName().
		/// </remarks>
		/// <param name="otherTrans">The second translator of the sync relationship.</param>
		/// <param name="syncAppType">The type of contract the relationship will
		/// be synchronizing. Use the SyncAppTypeValues enum to specify this parameter.</param>
        /// <returns>SyncObject.Error.Code set appropriately and Contract object if better error checking needed.</returns>
		/// <example>
		/// <para>Example 1 - An example showing how to add a contract.</para>
		/// <code lang="C#">
		/// Profile profile = (Profile)SyncAPI.SyncObject.Instance.GetActiveProfile();
		/// Translator otherTrans = 
		///		SyncObject.Instance.GetTranslatorList().GetTranslatorByName("WinClient2 PocketPC Phone Edition");
		/// Contract contract = SyncObject.Instance.AddContract(otherTrans, SyncAppType.Contacts);
		/// if (contract != null)
		/// {
		///		string defaultAppName = "";
		///		int defaultAppSynctype;
		///		string otherAppName = "";
		///		int otherAppSyncType;
		///		contract.GetApps(defaultAppName, out defaultAppSynctype, otherAppName, out otherAppSyncType);
		///		Console.WriteLine(string.Format("New Contract created with {0} SyncAppType and syncing {1} to {2}.",
		///			profile.Name, defaultAppName, otherAppName));
		///  }</code>
		/// </example>
		internal NorriRix.IRContract3 AddContract(Translator otherTrans, SyncAppType syncAppType)
		{
			LogFunctionCall("SyncObject::AddContract");

			NorriRix.IRContract3 newContract = null;

			// The default translator is the SyncSource
			Translator defaultTrans = _translatorList.GetDefaultTranslator();
			// No contract is added during a sync, without a current profile, with a null
			// otherTrans, or for an app type either side lacks. In all these cases null is
			// returned without setting an error.
			if (null == defaultTrans)
			{
				SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_CreateProfileDefaultTranslatorNotFound,
					"Specified default translator not found");
				return null;
			}

			// Add a new contract if one doesn't already exist of the given type
			try
			{
				if (!SyncAPI.Manager.SyncInProgress && (_currentEngineProfile != null) && 
					(defaultTrans != null) && (otherTrans != null))
				{
					IRContracts contracts = _currentEngineProfile.Contracts;
					if (defaultTrans.IsAppSupported(syncAppType) && otherTrans.IsAppSupported(syncAppType))
					{
						TranslatorApp defaultTransApp = defaultTrans.GetApp(syncAppType);
						TranslatorApp otherTransApp = otherTrans.GetApp(syncAppType);

						newContract = (IRContract3)contracts.Add(
							defaultTransApp.GetAppID(), otherTransApp.GetAppID(), 
							(int)ContractType.ContractTypeManual, _engineReg.GetMappingFileName(
							defaultTrans.GetTranType(), (int)syncAppType, otherTrans.GetTranType(),
							(int)syncAppType, GetUserDataPath()));

						newContract.SyncAppType = (int)syncAppType;

						// Set the PhotoSync value if it is a contacts contract
						if ((newContract.SyncAppType == (int)SyncAppType.Contacts) &&
							defaultTrans.SupportsPhotoSync() && otherTrans.SupportsPhotoSync())
						{
							newContract.PhotoSync = (int)YesNoType.YES;
						}
						
						// Automatically sets the DataSourceId for the profile from the first
						// connected device.
						SetDeviceIfConnected(defaultTrans, otherTrans);

						// Save is called here, so callers need not call Profile.Save after
						// AddContract.
						_currentEngineProfile.Save();
					} // if default trans supports app
				} // if (!SyncAPI.Manager.SyncInProgress &&) ...
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
				newContract = null;
			}

			return newContract;
		}

		/// <summary>
		/// Checks to see if there are any connected devices for the given translator types
		/// and sets the corresponding device for the current profile.
		/// </summary>
		internal int SetDeviceIfConnected(Translator DefaultTrans, Translator OtherTrans)
		{
			DeviceInfo[] pcDevices = new DeviceInfo[1];
			Object[] pcDevicesArray = new Object[1];
			try
			{
				int devTransID = 0;
				// The default translator is checked first. If neither side is a device translator,
				// devTransID stays 0 and nothing is queried.
				if (DefaultTrans.IsDeviceTranslator())
				{
					devTransID = DefaultTrans.GetID();
				}
				else if (OtherTrans.IsDeviceTranslator())
				{
					devTransID = OtherTrans.GetID();
				}

				if (0 != devTransID)
				{
					// At most one connected device is requested, so only the first one is ever
					// used.
					_syncEngine.GetConnectedDevicesFromTrans(devTransID, 1, ref pcDevicesArray);
					if (pcDevicesArray != null)
					{
						for (int i = 0; i < 1; i++)
						{
							if (null != pcDevicesArray[i])
							{
								pcDevices[i] = (DeviceInfo)pcDevicesArray[i];
							}
						}
					}
					if (null != pcDevices[0])
					{
						// The connected device is registered against OtherTrans's id even when the
						// device translator was the default one. The profile also records the
						// device id and type.
						_syncEngine.SetConnectedDeviceForTrans(OtherTrans.GetID(),
							pcDevices[0].DeviceID, pcDevices[0].DeviceType);
						_currentEngineProfile.DataSourceId = pcDevices[0].DeviceID;
						_currentEngineProfile.DeviceType = pcDevices[0].DeviceType;
					}
				}
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// The engine fills xmlString through the ref parameter. On exception the caller's string
		/// is left as the engine left it, and an error code is returned.
		/// </summary>
		internal int GetGeneralConfigInfo(string selector, ref string xmlString, int translatorType)
		{
			try
			{
				LogFunctionCall("SyncObject::GetGeneralConfigInfo");
				_syncEngine.GetGeneralConfigInfo(selector, ref xmlString, translatorType);
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Returns an array of strings that contains all of the profile names that currently
		/// exist within the sync api.
		/// </summary>
		/// <returns>Returns a list containing the names of the profiles available for the current sync account.</returns>
		public object GetProfileNames()
		{
			List<string> profileNames = new List<string>();
			for (int i = 0; i < _profiles.Count; i++)
			{
				IRProfile4 prof = (IRProfile4)_profiles[i];
				if (prof.IsDeleted() == 0)
				{
					profileNames.Add(prof.Name);
				}
			}
			return profileNames;
		}

		/// <summary>
		/// Sets the active profile to the profile specified by the given name.
		/// </summary>
		/// <param name="profileName">The profile to make the current profile.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		/// <example>
		/// <para>Example 1 - An example showing how to create a profile.</para>
		/// <code>
		/// int err = SyncObject.Instance.SetActiveProfile("Batman");
		/// if (err &lt; 0) { // handle error }</code>
		/// </example>
		public int SetActiveProfile(string profileName)
		{
			LogFunctionCall("SyncObject::SetActiveProfile");
			SyncAPI.Error.ClearError();

			if (SyncAPI.Manager.SyncInProgress)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_SetActiveProfileFailedSyncInProgress,
					"Sync already in progress");
			}

			// Locate the profile with the specified name.
			for (int i = 0; i < _profiles.Count; i++)
			{
				IRProfile4 prof = (IRProfile4)_profiles[i];

				// The first non-deleted profile whose name matches exactly is activated. If names
				// were duplicated, later ones would be unreachable.
				if (prof.IsDeleted() == 0 && profileName == prof.Name)
				{
					if (this.SetEngineProfile(prof) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}
					return SyncAPIErrors.SUCCESS;
				}
			}

			// Was not found.
			return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_SetActiveProfileReceivedInvalidProfile,
				"That profile does not exist");
		}

		/// <summary>
		/// Sets the profile in the Engine.
		/// </summary>
		/// <param name="newProfile">The new profile to set as active.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		private int SetEngineProfile(IRProfile4 newProfile)
		{
			try
			{
				// The engine's active profile id is set and saved before the managed reference is
				// swapped. If that fails, _currentEngineProfile still points at the old profile.
				_profiles.ActiveProfile = newProfile.Id;
				newProfile.Save();
			}
			catch (Exception ex)
			{
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			if (_currentEngineProfile != null)
			{
				// Release the interface properly, mucking what we want has no effect on the object.
				EngineObject.Release(_currentEngineProfile);
			}
			
			// newProfile becomes the current profile even if it is the same wrapper just released
			// above.
			_currentEngineProfile = newProfile;

			// Refresh the current profile object so that its members will be in sync
			// with the Engine as they should be.
			SyncAPI.ActiveProfile.RefreshProfileObject();

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Determines the profile that is currently active and creates a reference.
        /// <para/>
		/// This function should only be called by RenameEngineProfile(), SetEngineProfile() and the 
		/// SyncObject.Initialize() functions because the _currentEngineProfile interface must be initialized to point
		/// at the result of the _profiles.ActiveProfile property before this function is called.
		/// </summary>
		internal int InitializeActiveProfileAndCOMmember()
		{
			LogFunctionCall("SyncObject::InitializeActiveProfileAndCOMmember");

			int ActiveID = 0;
			try
			{
				// _profiles must already be loaded. The active id is read before searching, and 0
				// is kept if the engine reports none.
				if (_profiles != null)
				{
					ActiveID = _profiles.ActiveProfile;
				}
				else
				{
					LogMessage("_profiles is null");
					return SyncAPI.Error.SetAPIErrorWithDescription(16001, "_profiles is null");
				}
			}
			catch (Exception ex)
			{
				LogMessage("Exception caught: getting ActiveProfile");
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			try
			{
				// Find the profile object with the correct ID
				for (int i = 0; i < _profiles.Count; ++i)
				{
					IRProfile4 prof = (IRProfile4)_profiles[i];

					// If no non-deleted profile has the active id, _currentEngineProfile is left
					// unchanged. The refresh below still runs.
					if ((prof.IsDeleted() == 0) && (prof.Id == ActiveID))
					{
						// Release existing reference
						if (_currentEngineProfile != null)
						{
							int count = 0;
							do
							{
								count = EngineObject.Release(_currentEngineProfile);
							}
							while (count > 0);
						}

						// Create new reference
						_currentEngineProfile = prof;
						break; // stop looking.
					}
				}
			}
			catch (Exception ex)
			{
				LogMessage("GetActiveProfile() Exception caught in contract creation loop");
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			// Refresh the current profile object so that its members will be in sync
			// with the Engine as they should be.
			SyncAPI.ActiveProfile.RefreshProfileObject();

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Deletes an existing with the specified name.
        /// <para/>
		/// If the current active profile is being deleted then the default profile will be made active, 
		/// or a new one will be created and made active if no acceptable profiles exist.
		/// </summary>
		/// <param name="profileName">The profile name to delete.</param>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		/// <example>
		/// <para>Example 1 - An example showing how to create a profile.</para>
		/// <code>
		/// int err = SyncObject.Instance.DeleteProfile("Batman");
		/// if (err &lt; 0) { // handle error }</code>
		/// </example>
		public int DeleteProfile(string profileName)
		{
			SyncAPI.Error.ClearError();
			LogFunctionCall("SyncObject::DeleteProfile");

			if (SyncAPI.Manager.SyncInProgress)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ProfileDeletionFailed,
					"Cannot delete profile while sync in progress");
			}

			// Locate the profile with the specified name then delete it.
			bool bFound = false;
			int currentProfId = 0;
			for (int i = 0; i < _profiles.Count; i++)
			{
				IRProfile4 prof = (IRProfile4)_profiles[i];

				if (prof.IsDeleted() == 0 && profileName == prof.Name)
				{
					currentProfId = prof.Id;
					// Delete only marks the profile. It stays in the collection with IsDeleted
					// non-zero, which is why the loops below still skip deleted entries.
					prof.Delete();  // given the specified Profile object
					bFound = true;
					break;
				}
			}

			if (!bFound)
			{
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ProfileDeletionFailed,
					"That profile does not exist");
			}

			// When the deleted profile was the active one, the first remaining profile becomes
			// active. If there is none, an unnamed placeholder is created.
			if (currentProfId == _profiles.ActiveProfile)
			{
				// The default profile gets deleted so it can't be used any more.
				// The default should never be the only profile as well.
				// Set the next available profile to be active and delete the default profile.
				for (int i = 0; i < _profiles.Count; i++)
				{
					IRProfile4 prof = (IRProfile4)_profiles[i];

					if (prof.IsDeleted() == 0)
					{
						// A profile deleted is automatically saved by the Engine.
						// No need to call currentProfile.Save
						return this.SetEngineProfile(prof);
					}
				}

				// We didn't find one so we are down to 0 profiles, create the default profile.
				return this.CreateProfile("");
			}

			if (_currentEngineProfile != null)
			{
				_currentEngineProfile.Save();
			}

			return SyncAPIErrors.SUCCESS;
		}
		#endregion // Profiles

		#region Filters
		/// <summary>
		/// gets an array of fields that are able to be filtered for a given contract,
		/// populating each FilterField object.
		/// </summary>
		/// <param name="pContract">The contract to query the fields for.</param>
		/// <param name="bDefault">Whether or not the first translator is the PIM items or the second.</param>
        /// <returns>Collection of FilterField items that are filterable.</returns>
		public object GetFilterableFieldsForContract(iAnywhere.SyncApi.Contracts.Contract pContract, bool bDefault)
		{
			List<FilterField> tmpArray = new List<FilterField>();

			// get the id of the app we need to get the fields for, default or other
			int nAppID = pContract.DefaultSyncAppId;
			if ( !bDefault )
			{
				nAppID = pContract.OtherSyncAppId;
			}

			try 
			{
				// get all the fields, and cycle through them to find all filterable fields
				IRFields fields = _syncEngine.get_AppFields(nAppID, pContract.ContractId);

				// If no fields were returned, we need to call get field mapping to force
				// the fields to be populated and refilter for available fields.
				if (fields.Count == 0)
				{
					this.GetFieldMapping(pContract, 5, false);
					fields = _syncEngine.get_AppFields(nAppID, pContract.ContractId);
				}

				for (int i=0; i<fields.Count; i++)
				{
					IRField field = fields.get_Item(i);

					// Make sure the data field is not a filter key, can be filtered, and not a calculated field
					if (((field.Flags & (int)FieldFlags.APPFLAG_FILTERABLE) == 
						  (int)FieldFlags.APPFLAG_FILTERABLE) && 
						((field.Flags & ((int)FieldFlags.APPFLAG_KEYFIELD | (int)FieldFlags.APPFLAG_INLINECALC)) <= 0)) // This is not filterable
					{
						// Check to see if the data field is a photo field
						if ((field.Flags & (int) FieldFlags.APPFLAG_ISPICTURE) == (int)FieldFlags.APPFLAG_ISPICTURE)
						{
							tmpArray.Add(new FilterField(field.Name, field.Id, field.DisplayOrder, field.Type, true, field.Flags));
						}
						else
						{
							tmpArray.Add(new FilterField(field.Name, field.Id, field.DisplayOrder, field.Type, false, field.Flags));
						}
					} // end if flags is set
				} // end for loop
			} // end try
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			// On error the fields collected so far are returned, possibly an empty list. The error
			// is recorded in SyncAPI.Error.
			return tmpArray;
		}
		public FilterField GetFirstFilterableFieldForContract(iAnywhere.SyncApi.Contracts.Contract pContract, bool bDevice)
		{
			// Iteration starts at 0 over a fresh snapshot. Before the first call, the index is -1,
			// so GetNext returns null.
			_filterableFieldIndex = 0;
			_filterableFields = (List<FilterField>)GetFilterableFieldsForContract(pContract, bDevice);
			return GetNextFilterableFieldsForContract();
		}
		public FilterField GetNextFilterableFieldsForContract()
		{
			FilterField tmpFilterField = null;

			// null marks the end of iteration or no prior call to GetFirst. The index only
			// advances when an item is returned.
			if(_filterableFields != null && _filterableFieldIndex >= 0 && _filterableFieldIndex < _filterableFields.Count)
			{
				tmpFilterField = _filterableFields[_filterableFieldIndex++];
			}
			return tmpFilterField;
		}

		/// <summary>
		/// Gets the Conduit level filter list for a contract.
		/// </summary>
		/// <remarks>
		/// If the Source or Target translator has filters in its TransConfig.xml, those filters
		/// are returned within the Filter List and there are entries in the XTNDConnectConduit.filters
		/// generated. Otherwise, there will not be entries in the Filter List nor will the 
		/// XTNDConnectConduit.filters file be generated. At present, there are not any translators
		/// that have these filterable key field entries in the TransConfig.xml file.
		/// </remarks>
		/// <param name="contract">The contract to get the Filter List from.</param>
		/// <returns>the Conduit level FilterList or null on error.</returns>
		public iAnywhere.SyncApi.Contracts.FilterList GetFilterList(iAnywhere.SyncApi.Contracts.Contract contract)
		{
			try
			{
                iAnywhere.SyncApi.Contracts.FilterList filterList = new iAnywhere.SyncApi.Contracts.FilterList(_syncEngine, contract);
				// A list that fails to load returns null, the same as an exception.
				if (filterList.LoadFilterList())
				{
					return filterList;
				}
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Checks to see if a ConFilter_X.fxs file exists for the specified contract, it
		/// is instantiated into an object if so, or null is returned otherwise.
		/// </summary>
		/// <param name="pContract"></param>
		/// <returns></returns>
		public Contracts.ContractMailFilter LoadContractEmailFilters(Contracts.Contract pContract)
		{
			iAnywhere.SyncApi.Contracts.ContractMailFilter result = null;

			// if the file exists, load it and return it
			string mFilterPath = GetUserDataPath() + @"\Data\ConFilter_" + pContract.ContractId + @".fxs";
			if (File.Exists(mFilterPath))
			{
				System.Xml.Serialization.XmlSerializer serializer =
					new System.Xml.Serialization.XmlSerializer(typeof(iAnywhere.SyncApi.Contracts.ContractMailFilter));

				TextReader reader = new StreamReader(mFilterPath);
				result = (iAnywhere.SyncApi.Contracts.ContractMailFilter)serializer.Deserialize(reader);

				reader.Close();
			}

			return result;
		}

		/// <summary>
		/// Saves an email filter to the proper file, overwriting an existing one, or deleting it
		/// if a null object is passed in.
		/// </summary>
		/// <param name="pContract"></param>
		/// <param name="pMailFilter"></param>
		public void SaveContractEmailFiltersToFile(Contracts.Contract pContract, Contracts.ContractMailFilter pMailFilter)
		{
           	string mFilterPath = GetUserDataPath() + @"\Data\ConFilter_" + 
				pContract.ContractId + @".fxs";

			// Passing null deletes the stored filter. A missing file is not an error.
			if (pMailFilter == null) // delete the contract filter
			{
				if (File.Exists(mFilterPath))
				{
					File.Delete(mFilterPath);
				}
			}
			else // serialize the contract filter into the file
			{
				System.Xml.Serialization.XmlSerializer mSerializer = 
					new System.Xml.Serialization.XmlSerializer(
					typeof(iAnywhere.SyncApi.Contracts.ContractMailFilter));

				//Write the XML to the file.
				TextWriter writer = new StreamWriter(mFilterPath, false);

				mSerializer.Serialize(writer, pMailFilter);
				writer.Close();
			}
		}
		#endregion // get/set filters

		#region Sync methods

		/// <summary>
		/// Gets a syncML sync string from the engine's resource dll
		/// </summary>
		/// <param name="nResourceID">Which resource id you wish to retrieve</param>
		/// <returns></returns>
		public string GetSyncString(long nResourceID)
		{
			if (_syncEngine == null)
			{
				string ErrMsg = "GetSyncString - Error: Engine not initialized.";
				LogMessage(ErrMsg);
				SyncAPI.Error.SetAPIErrorWithDescription(16002, ErrMsg);
				return "";
			}

			string sResult = "";

			try
			{
				sResult = _syncEngine.GetStringFromResource((int)nResourceID);
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
            }

			return sResult;
		}

		/// <summary>
		/// Returns if the local filesystem translator is initialized or not
		/// </summary>
		/// <param name="translatorID"></param>
		/// <returns></returns>
		internal bool IsTranslatorDllInitialized(int translatorID)
		{
			try
			{
				if (_syncEngine.IsTranslatorDllInitialized(translatorID) == SyncAPIErrors.SUCCESS)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				_syncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "SyncObject::IsTranslatorDllInitialized - Error: Unexpected exception caught.");
				_syncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, ex.Message);
            }

			return false;
		}

		/// <summary>
		/// Returns the path of the help file.
		/// </summary>
		/// <returns>the path of the help file.</returns>
		public string GetHelpFile()
		{
			LogFunctionCall("SyncObject::GetHelpFile");
			return GetHelpFilePathFromRegistry();
		}

		/// <summary>
		/// Starts a synchronization of the current profile.
		/// </summary>
		/// <remarks>Perform synchronization in a seperate thread. Monitor EngineEventListener.
		/// for events thrown</remarks>
		/// <returns>SyncAPIErrors.SUCCESS or an error code.</returns>
		internal int StartSync()
		{
			LogFunctionCall("SyncObject::StartSync");

            // Prevent sync with non existent profile or no profiles.
            try
            {
                // The active profile id is read fresh from the engine. Zero or below means there
                // is nothing to sync.
                if (((IRProfiles2)((IRUser)_xcSyncEngine.CurrentUser).Profiles).ActiveProfile <= 0)
                {
                    string ErrMsg = "Cannot start sync - There is no active profile.";
                    LogMessage(ErrMsg);
                    return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_StartSyncNoCurrentProfile, ErrMsg);
                }

				// Release the current conflict list so that it doesn't contain stale info.
				_conflictList = null;
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
            }

			if (!_syncApiInitialized)
			{
				string ErrMsg = "Cannot start sync - Not Logged into Sync Engine.";
				LogMessage(ErrMsg);
				return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_SyncStartEngineLoginFailed, ErrMsg);
			}

			// Start the sync, in another thread
			try
			{
				// Get reference to main thread's Dispatcher
				_asyncDispatcher = Dispatcher.CurrentDispatcher;

				_syncEngine.StartSync();

			}
			catch (Exception ex)
			{
				_asyncDispatcher = null;
				return SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			// SyncInProgress is set only after the engine accepted the start. It blocks profile
			// changes until it is cleared elsewhere.
			SyncAPI.Manager.SyncInProgress = true;
			return SyncAPIErrors.SUCCESS;
		}	

		/// <summary>
        /// Sends a signal to all translators to cancel the sync. This method also updates the statusinfowindow.
		/// </summary>
        /// <returns>returns SyncAPIErrors.SUCCESS</returns>
		internal int SendCancelSyncSignalToTranslators()
		{
			LogFunctionCall("SyncObject::CancelSync");

			// A cancel request with no sync in progress is ignored and still reports success.
			if (!SyncAPI.Manager.SyncInProgress)
			{
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "SendCancelSyncSignalToTranslators() called while no sync in progress");
				return SyncAPIErrors.SUCCESS;  // it is probably over already
			}

            // The named event is opened by name only. When it does not exist, the signal is
            // skipped and only the status window flag below is set.
            IntPtr hEvent = OpenEvent(0x100002, false, "XCPC STATUSDLG CANCELLED");
            if (hEvent != IntPtr.Zero)
            {
                SetEvent(hEvent);
                CloseHandle(hEvent);
            }

			// Let the sync engine know, but don't throw exceptions
			try
			{
				// Failure to flag the status window is recorded, but the method still returns
				// success.
				_statusInfoWnd.Cancelled = (int)YesNoType.YES; // FYI - tell the statusinfowindow that is was cancelled
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}

			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Get the instance of the app level mapping's SyncLog.
		/// </summary>
		public SyncLog SyncLog
		{
			get { return _syncLog; }
		}

		/// <summary>
		/// Gets the list of current conflicts.
		/// </summary>
        /// <returns>List of current conflicts or null if an error occurred.</returns>
		public SyncActions.ConflictList ConflictList
		{
			get
			{
				try
				{
					// The list is built lazily and reused until StartSync clears it.
					if (_conflictList == null)
					{
						_conflictList = new SyncActions.ConflictList((IRXCPCSync3ConflictsAndErrors)_xcSyncEngine);
					}
				}
				catch (Exception ex)
				{
					SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
				}

				return _conflictList;
			}
		}

		/// <summary>
		/// Gets the <see cref="SyncActions.ErrorWarningList"/> of possible sync errors or warnings.
		/// </summary>
        /// <returns>List of sync errors or warnings or null is an error occurred.</returns>
		public SyncActions.ErrorWarningList ErrorWarningList
		{
			get
			{
				SyncActions.ErrorWarningList errorWarningList = null;

				try
				{
					// A new error and warning list is built on every access, unlike ConflictList.
					IRXCPCSync3ConflictsAndErrors pErrorsAndConflicts = (IRXCPCSync3ConflictsAndErrors)_xcSyncEngine;
					errorWarningList = new SyncActions.ErrorWarningList(pErrorsAndConflicts);
				}
				catch (Exception ex)
				{
					SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
				}

				return errorWarningList;
			}
		}


		/// <summary>
		/// Gets the <see cref="SyncActions.DeleteConfirmation"/> object used in confirming deletions.
		/// </summary>
		/// <returns>Returns the <see cref="SyncActions.DeleteConfirmation"/> object on success, null on error.</returns>
		public SyncActions.DeleteConfirmation DeleteConfirmation
		{
			get
			{
				SyncActions.DeleteConfirmation confirmation = null;

				try
				{
					confirmation = new SyncActions.DeleteConfirmation(
						((IRXCPCSync3ConflictsAndErrors)_xcSyncEngine).DeleteConfirmation);
				}
				catch (Exception ex)
				{
					SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
				}

				return confirmation;
			}
		}

		#endregion // Sync methods

		#region Field Mapping

		/// <summary>
		/// Gets a getFieldMapping object for each of the contracts in the given profile
		/// </summary>
		/// <param name="contract">The contract of interest.</param>
		/// <param name="maxRecordCount">The maximum number of records for which to allow a preview.</param>
		/// <param name="reverseOrder">Specifies whether to display the it in reverse order.  
		/// If it is set to false then the items will be displayed in the default order which is 
		/// Default, Other.</param>
		/// <returns>Returns the Sync.FieldMapping object of specified type on success, null if not found/error.</returns>
		public FieldMapping GetFieldMapping(iAnywhere.SyncApi.Contracts.Contract contract, int maxRecordCount, 
			bool reverseOrder)
		{
			FieldMapping fieldMapping = null;
			try
			{
                fieldMapping = new FieldMapping(_syncEngine, contract, maxRecordCount, reverseOrder);
			}
			catch (Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
			return fieldMapping;
		}
		#endregion // Field Mapping

		#region Log methods
		/// <summary>
		/// Adds a new log file header.
		/// </summary>
		private void AddLogHeader()
		{
			try
			{
				PreferencesManager preferenceMgr = this.GetPreferencesManager();
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "---------------------");

                string sProductId = "";
                // The product id, version parts and other values stay at their defaults if the
                // preference reads leave them unchanged.
                preferenceMgr.GetText(PreferenceScope.PrefScope_General, "/Settings/ProductId", ref sProductId);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Product ID: " + sProductId);

				int major = 0;
				int minor = 0;
				int small = 0;
				int build = 0;
				preferenceMgr.GetInteger(PreferenceScope.PrefScope_General, "/Settings/ProductMajorVersion", ref major);
				preferenceMgr.GetInteger(PreferenceScope.PrefScope_General, "/Settings/ProductMinorVersion", ref minor);
				preferenceMgr.GetInteger(PreferenceScope.PrefScope_General, "/Settings/ProductSmallVersion", ref small);
				preferenceMgr.GetInteger(PreferenceScope.PrefScope_General, "/Settings/ProductBuildNumber", ref build);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "SyncSDK Version: " + major + "." + minor + "." + small + "." + build);

                string sAPIType = "";
                // APIType is always Source in this build, so the log shows "Source".
                switch (SyncObject.Instance.APIType)
                {
                    case SyncAPIType.Binary: sAPIType = "Binary"; break;
                    case SyncAPIType.Eval: sAPIType = "Evaluation"; break;
                    case SyncAPIType.Source: sAPIType = "Source"; break;
                }
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "SyncAPI Type: " + sAPIType);

                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Current UTC Datetime: " + DateTime.UtcNow);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Current Local Datetime: " + DateTime.Now);

				bool isDst = TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "DST/Summer Time: " + isDst);

				// metric content path
				string metricContendPath = "";
				preferenceMgr.GetText(PreferenceScope.PrefScope_General, "/Settings/Paths/UserDataPath", ref metricContendPath);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "User Data Path: " + metricContendPath);
				// P2P (OS) version
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Operating System: " + Environment.OSVersion.ToString());
				// language code
				string sLocale = "";
				preferenceMgr.GetText(PreferenceScope.PrefScope_General, "/Settings/LanguageId", ref sLocale);
                SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Language ID: " + sLocale);
				// log verbosity level
				int logLevel = 0;
				preferenceMgr.GetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogLevel", ref logLevel);
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "Log Verbosity: " + logLevel);

				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "---------------------");
			}
			catch (System.Exception ex)
			{
				SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
			}
		}

		/// <summary>
		/// Recycles the log files.
		/// </summary>
		internal void RecycleTheLogs()
		{
			// The current log is written out first, and a new header then begins the next log.
			_syncLog.WriteLog();
			AddLogHeader();
		}
		#endregion // Logging methods

		#region Device methods
		private bool VerifyDeviceID(int nDeviceTransID)
		{
            bool bResult = true;

            try
            {
				LogAction("Entering _syncEngine.get_MachineId");
                string machineId = _syncEngine.get_MachineId(nDeviceTransID);
				LogAction("Exiting _syncEngine.get_MachineId");

				// An empty machine id, or any exception, counts as an unverified device.
				if (machineId == "")
                {
                    bResult = false;
                } 
            }
            catch (Exception ex)
            {
                SyncAPI.Error.SetAPIErrorWithXmlString(ex.Message);
                bResult = false;
            }

            return bResult;
        }
		#endregion // Device stuff

		#region C:\Documents and Settings\All Users\Application Data\<OEMID> methods
		private int CreateUserDirectory(string userPath)
		{
			if (!Directory.Exists(userPath))
			{
				try
				{
					// CreateDirectory also creates missing parent folders. An existing folder is
					// left as is and reports success.
					Directory.CreateDirectory(userPath);
				}
				catch (Exception ex)
				{
					SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "CreateUserDirectory() Caught unexpected exception trying to create directory");
					SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, userPath);
					SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, ex.Message);
					return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InitializeUserSpace, ex.Message);
				}
			}

			return SyncAPIErrors.SUCCESS;
		}
		#endregion // Path stuff

		#region GetResourcePath
		/// <summary>
		/// Gets the path of the help file from the registry entry.
		/// </summary>
		/// <returns>Returns the path of the help file on success, otherwise a blank string.</returns>
		private string GetHelpFilePathFromRegistry()
		{
			string uiRegPath = _uiRegistryPath;

            string sPath = "";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(uiRegPath);
            if (regKey != null)
            {
                // Returns null rather than blank when the key exists but has no HelpFile value.
                sPath = (String)regKey.GetValue("HelpFile");
            }

			return sPath;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <returns>displayname/></returns>
		private string GetDisplayName()
		{
			string uiRegPath = _uiRegistryPath;
			
			string displayName = "";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(uiRegPath);
			if (regKey != null)
			{
				// A missing DisplayName value gives null, which is then passed to
				// ClientDisplayName.
				displayName = (String)regKey.GetValue("DisplayName");
			}

			return displayName;
		}
		#endregion // PreferenceDlgBox


		#region Get Translator methods
		/// <summary>
		/// Returns the <see cref="Translator"/> with the specified identifier.
		/// </summary>
		/// <param name="nTransID">The identifier of the <see cref="Translator"/> to return.</param>
		/// <returns>
		/// Returns the Translator object of the specified identifier on success, 
		/// otherwise null.
		/// </returns>
		public Translator GetTranslator(int nTransID)
		{
			Translator translator = null;

			if (_translatorList == null)
			{
				return null;
			}

			translator = _translatorList.GetTranslatorWithId(nTransID);

			return translator;
		}

		/// <summary>
		/// Returns the <see cref="Translator"/> with the specified name.
		/// </summary>
		/// <param name="transName">The name of the <see cref="Translator"/> to return.</param>
		/// <returns>
		/// Returns the Translator object of the specified name on success, 
		/// otherwise null.
		/// </returns>
		public Translator GetNamedTranslator(string transName)
		{
			if (_translatorList == null)
			{
				return null;
			}
			return _translatorList.GetTranslatorByName(transName);
		}
		#endregion // Get Translator methods

		#region Logging Wrappers
		/// <summary>
		/// Logs that a public method for this API object has been called.
		/// </summary>
		/// <param name="sFunction">The public function name that was called.</param>
		private void LogFunctionCall(string sFunction)
		{
			SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, sFunction);
		}

		/// <summary>
		/// Logs a message in the receiving process's log file.
		/// </summary>
		/// <param name="sMessage">Message to be logged.</param>
		private void LogMessage(string sMessage)
		{
			SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, sMessage);
		}

		/// <summary>
		/// Logs an action in the receiving process's log file.
		/// </summary>
		/// <param name="sAction">Action being taken.</param>
		private void LogAction(string sAction)
		{
			SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, sAction);
		}
		#endregion // Logging Wrappers

		/// <summary>
		/// Detects the type of front end that is using the Sync API.
		/// </summary>
		/// <remarks>
		/// Currently this will find C++/MFC, C# WinForms, and C# WPF detection.
		/// If someone decides to use a different windowing implementation
		/// than these three, it should still be determined to be C# WinForms,
		/// since we know .NET is being used.
		/// </remarks>
		/// <returns></returns>
		private SyncApiUserType DetectFrontEndType()
		{
			System.Windows.Forms.FormCollection forms = System.Windows.Forms.Application.OpenForms;
			// With no open WinForms forms and no WPF Application, the host is taken to be
			// unmanaged. Any open WinForms form means WinForms, even in a mixed host.
			if (0 == forms.Count) 
			{
				if (!IsWpfApplicationRunning()) // if we are using C++/MFC
				{
					SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
						"SyncObject.DetectFrontEndType C++ MFC UI detected.");
					return SyncApiUserType.Unmanaged; 
				}
				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
					"SyncObject.DetectFrontEndType C# WPF UI detected.");
				return SyncApiUserType.CSharpWPF;
			}
			SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
				"SyncObject.DetectFrontEndType C# Forms UI detected.");
			return SyncApiUserType.CSharpForms;
		}

		private static bool IsWpfWindow(object parentForm)
		{
			return parentForm is System.Windows.Window;
		}

		private static int WpfWindowHandle(object wpfWindow)
		{
			return (int)new System.Windows.Interop.WindowInteropHelper((System.Windows.Window)wpfWindow).Handle;
		}

		/// <summary>
		/// Application.Current is read only once PresentationFramework is loaded: without it no WPF
		/// application runs, and a host that has no WPF never has to load it.
		/// </summary>
		private static bool IsWpfApplicationRunning()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.GetName().Name == "PresentationFramework")
				{
					return WpfApplicationCurrent() != null;
				}
			}
			return false;
		}

		private static object WpfApplicationCurrent()
		{
			return System.Windows.Application.Current;
		}

		/// <summary>
		/// Springboard function to call the post upgrade action methods, if needed.
		/// </summary>
		/// <param name="fileEnginePath"></param>
		/// <param name="userFolderPath"></param>
		/// <returns></returns>
		private int PerformPostUpgradeActions(string fileEnginePath, string userFolderPath)
		{
			// Determine whether post-upgrade actions need to be taken
			PostUpgradeSyncConfigAction postUpgradeAction = new PostUpgradeSyncConfigAction();
			if (postUpgradeAction.Initialize(fileEnginePath, userFolderPath) !=
				SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Upgrade actions run only once per upgrade. The user space version is then stamped
			// and saved so the next start skips them.
			if (postUpgradeAction.IsFirstRunAfterUpgrade)
			{
				// update syncconfig file
				// retrieve upgrade version value in syncconfig file
				if (postUpgradeAction.IsUserSpaceVersionOlderThan(7, 4, 2))
				{
					// Added POST_UPGRADE_ACTION_WINVISTA
					string relativeFileName = @"\Translators\WinVista\TransConfig.xml";
					if (PerformPostUpgradeWinVistaAction(fileEnginePath + relativeFileName,
						userFolderPath + relativeFileName) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}

					// Added POST_UPGRADE_ACTION_RIMBB
					relativeFileName = @"\Translators\TorroraBB\TransConfig.xml";
					if (PerformPostUpgradeTorroraBBAction(fileEnginePath + relativeFileName,
						userFolderPath + relativeFileName) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}

					// Added POST_UPGRADE_ACTION_LOTUSNOTES
					relativeFileName = @"\Translators\LtNts4\TransConfig.xml";
					if (PerformPostUpgradeLtNts4Action(fileEnginePath + relativeFileName,
						userFolderPath + relativeFileName) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}

					// Added POST_UPGRADE_ACTION_OUTLOOKEXPRESS
					relativeFileName = @"\Translators\MSOE\TransConfig.xml";
					if (PerformPostUpgradeNoPreferencesAction(fileEnginePath + relativeFileName,
						userFolderPath + relativeFileName) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}

					// Added POST_UPGRADE_ACTION_PST
					relativeFileName = @"\Translators\MSOL\TransConfig.xml";
					if (PerformPostUpgradeNoPreferencesAction(fileEnginePath + relativeFileName,
						userFolderPath + relativeFileName) != SyncAPIErrors.SUCCESS)
					{
						return SyncAPI.Error.Code;
					}
				} // end if (postUpgradeAction.IsUserSpaceVersionOlderThan(7, 4, 2))

				// update existing files to upgrade and merge
				postUpgradeAction.UpdateUserSpaceVersion();
				if (postUpgradeAction.SaveUserSpaceSyncConfig() != SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}

				SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, 
					"First run after upgrade - all post upgrade actions complete.");
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Merges the Windows Vista user space TransConfig.xml file witht he
		/// default factory file.
		/// </summary>
		/// <param name="commonFilesFileName"></param>
		/// <param name="userSpaceFileName"></param>
		/// <returns></returns>
		private int PerformPostUpgradeWinVistaAction(string commonFilesFileName,
			string userSpaceFileName)
		{
			PostUpgradeWinVistaAction mergeWinVistaFiles = new PostUpgradeWinVistaAction();
			if (mergeWinVistaFiles.Initialize(commonFilesFileName, userSpaceFileName) !=
				SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Perform the action
			if (mergeWinVistaFiles.IsUpgradeRequired)
			{
				if (mergeWinVistaFiles.PerformPostUpgradeAction() != SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Merges the TorroraBB user space TransConfig.xml file with the default factory file.
		/// </summary>
		/// <param name="commonFilesFileName"></param>
		/// <param name="userSpaceFileName"></param>
		/// <returns></returns>
		private int PerformPostUpgradeTorroraBBAction(string commonFilesFileName,
			string userSpaceFileName)
		{
			PostUpgradeTorroraBBAction mergeTorroraBBFiles = new PostUpgradeTorroraBBAction();
			if (mergeTorroraBBFiles.Initialize(commonFilesFileName, userSpaceFileName) !=
				SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Perform the action
			if (mergeTorroraBBFiles.IsUpgradeRequired)
			{
				// This translator uses the nonstandard merge path instead of
				// PerformPostUpgradeAction.
				if (mergeTorroraBBFiles.PerformNonstandardPostUpgradeAction() !=
					SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Merges the LotusNotes user space TransConfig.xml file with the default factory file.
		/// </summary>
		/// <param name="commonFilesFileName"></param>
		/// <param name="userSpaceFileName"></param>
		/// <returns></returns>
		private int PerformPostUpgradeLtNts4Action(string commonFilesFileName,
			string userSpaceFileName)
		{
			PostUpgradeLtNts4Action mergeLtNts4Files = new PostUpgradeLtNts4Action();
			if (mergeLtNts4Files.Initialize(commonFilesFileName, userSpaceFileName) !=
				SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Perform the action
			if (mergeLtNts4Files.IsUpgradeRequired)
			{
				if (mergeLtNts4Files.PerformPostUpgradeAction() != SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Merges the "nopreference" (PST and Outlook Express - MSOL and MSOE) user space TransConfig.xml file with 
		/// the default factory file.
		/// </summary>
		/// <param name="commonFilesFileName"></param>
		/// <param name="userSpaceFileName"></param>
		/// <returns></returns>
		private int PerformPostUpgradeNoPreferencesAction(string commonFilesFileName,
			string userSpaceFileName)
		{
			PostUpgradeNoPreferencesAction postUpgradeNoPrefs = new PostUpgradeNoPreferencesAction();
			if (postUpgradeNoPrefs.Initialize(commonFilesFileName, userSpaceFileName) !=
				SyncAPIErrors.SUCCESS)
			{
				return SyncAPI.Error.Code;
			}

			// Perform the action
			if (postUpgradeNoPrefs.IsUpgradeRequired)
			{
				if (postUpgradeNoPrefs.PerformPostUpgradeAction() != SyncAPIErrors.SUCCESS)
				{
					return SyncAPI.Error.Code;
				}
			}
			return SyncAPIErrors.SUCCESS;
		}

		/// <summary>
		/// Returns items in trial version.
		/// </summary>
		/// <returns>Items collection.</returns>
		public object GetTrialPIMItems()
		{
			// Return the query results
			return _syncItems;
		}

		/// <summary>
		/// Status of a record.
		/// </summary>
		public enum eRecordStatus : int
		{
			/// <summary>
			/// These numeric values are exchanged with the engine and must not be renumbered.
			/// </summary>
			UnchangedRec = 1,
			NewRec = 2,
			ModRec = 3,
			DelRec = 4,
			DelIgnoredRec = 5,
			ModIgnoredRec = 6,
			MergedFieldsRec = 7,
		}

		/// <summary>
		/// Conflict resolution method for two-way syncs.
		/// </summary>
		internal enum eTwoWayResMethod : int
		{
			/// <summary>
			/// These values must match the resolution codes the engine uses.
			/// </summary>
			customConflictAuto = 1,
			customConflictIgnore = 2,
			customConflictManual = 3,
			// The names Contract uses for the same resolution methods.
			twrPreferredWins = customConflictAuto,
			twrIgnore = customConflictIgnore,
			twrPromptUser = customConflictManual,
		}

		/// <summary>
		/// Engine action codes for a modified/modified conflict. The engine's number for keeping both
		/// records is not in the tree; 2 is the next code after the ignore action (1) Contract writes.
		/// </summary>
		internal enum twoWayActionTypes : int
		{
			actionClientTwoCopies = 2,
		}
	}
}
