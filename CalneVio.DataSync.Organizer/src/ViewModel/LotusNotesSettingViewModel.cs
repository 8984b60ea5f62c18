using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.DeviceManager;
using Torrora.Common.Utilities;

namespace CalneVio.DataSync.Organizer.ViewModel
{
	/// <summary>
	/// An user-interface component defining
	/// associated LotusNotes component advanced options.
	/// </summary>
	internal class LotusNotesSettingViewModel : TranslatorSettingViewModel
	{
		#region Properties

		private LotusNotesSettings LotusNotesSettings { get; set; }

		/// <summary>
		/// A value indicating whether to enable the settings user-interface element
		/// for selecting Lotus Notes configuration data location for the sync session.
		/// </summary>
		public bool EnableIniFileLocationSetting { get; private set; }

		/// <summary>
		/// A value indicating whether to enable the settings user-interface element
		/// for selecting Lotus Notes database location for the sync session.
		/// </summary>
		public bool EnableDbLocationSetting { get; private set; }

		/// <summary>
		/// A value indicating whether to enable the settings user-interface element
		/// for entering Lotus Notes connectivity password for the sync session.
		/// </summary>
		public bool EnablePasswordSetting { get; private set; }

		/// <summary>
		/// A value indicating whether to enable the settings user-interface element
		/// for shared calendar synchronization.
		/// </summary>
		public bool EnableSharedCalendarSyncSetting { get; private set; }

		/// <summary>
		/// True when settings exist but hold no usable password; false when no settings were
		/// supplied.
		/// </summary>
		public bool IsCredentialInputRequired
		{
			get { return LotusNotesSettings != null && !LotusNotesSettings.IsPasswordAvailable; }
		}

		/// <summary>
		/// A path to the Lotus Notes ini file to be used for the current sync session.
		/// </summary>
		public string NotesIniFilePath
		{
			get
			{
				// Returns null when the ini setting is disabled or no settings exist. The setter
				// ignores writes in the same cases.
				return (EnableIniFileLocationSetting && LotusNotesSettings != null)
					? LotusNotesSettings.NotesIniFilename : null;
			}
			set
			{
				if (EnableIniFileLocationSetting && LotusNotesSettings != null)
				{
					LotusNotesSettings.NotesIniFilename = value;
					OnPropertyChanged("NotesIniFilePath");
					IsModified = true;
				}
			}
		}

		private string _modifiedPassword;
		/// <summary>
		/// The Lotus Notes connectivity password to be used for the current sync session.
		/// </summary>
		public string Password
		{
			get
			{
				// A null cache means the password was never read, so the first read copies the
				// stored password. Later edits stay in _modifiedPassword until
				// ApplyCredentialChanges pushes them.
				if (_modifiedPassword == null && EnablePasswordSetting && LotusNotesSettings != null)
				{
					_modifiedPassword = LotusNotesSettings.Password;
				}
				return _modifiedPassword;
			}
			set
			{
				if (EnablePasswordSetting && LotusNotesSettings != null)
				{
					_modifiedPassword = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// A value indicating whether to store Lotus Notes connectivity password.
		/// </summary>
		public bool SavePassword
		{
			get
			{
				return (EnablePasswordSetting && LotusNotesSettings != null) ?
					LotusNotesSettings.SavePassword : false;
			}
			set
			{
				if (EnablePasswordSetting && LotusNotesSettings != null)
				{
					LotusNotesSettings.SavePassword = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// The ability to enable the toogle password option based on the synchronization action.
		/// During a "Sync now" action, the toggle option will be disabled.
		/// During a "Connect to the web" or from within the organizer options, the toggle option will be enabled.
		/// </summary>
		public bool EnablePasswordInput
		{
			get
			{
				// The input stays enabled in the credential prompt. Elsewhere, it is enabled only
				// while the password is being saved.
				return IsTranslatorInteraction || SavePassword;
			}
		}

		/// <summary>
		/// The value binding the visibility to the checkbox.
		/// When IsTranslatorInteraction, the check is conversely to SavePassword.
		/// </summary>
		public bool TogglePasswordOption
		{
			get
			{
				// The checkbox means "save password" in the prompt and "prompt at every sync"
				// elsewhere, so it is inverted outside the prompt. For example, with SavePassword
				// true on the options page, the toggle reads false.
				return IsTranslatorInteraction ? SavePassword : !SavePassword;
			}
			set
			{
				SavePassword = IsTranslatorInteraction ? value : !value;
				// Raised explicitly because EnablePasswordInput depends on SavePassword.
				OnPropertyChanged("EnablePasswordInput");
			}
		}

		/// <summary>
		/// Description for Lotus Notes connectivity password saving/prompting option.
		/// </summary>
		public string PasswordOptionDescription
		{
			get
			{
				return IsTranslatorInteraction ?
					Resources.Language.SavePassword : Resources.Language.PromptAtEverySync;
			}
		}

		/// <summary>
		/// A string value indicating Lotus Notes database location that will be configured to be used with a sync session.
		/// </summary>
		public string DatabaseLocation
		{
			get
			{
				// Stays null when the db setting is disabled or no settings exist.
				string databaseLocation = null;

				if (EnableDbLocationSetting && LotusNotesSettings != null)
				{
					databaseLocation = LotusNotesSettings.DatabaseFile;

					// The fallback order is: explicit file, then the name and server joined by the
					// resource format (only when both are present), then the settings' own
					// location, then a "not available" text.
					if (String.IsNullOrEmpty(databaseLocation))
					{
						string name = LotusNotesSettings.DatabaseName;
						string server = LotusNotesSettings.DatabaseServer;

						if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(server))
						{
							databaseLocation = LotusNotesSettings.DatabaseLocation;
						}
						else
						{
							databaseLocation = String.Format(Resources.Language.LotusNotesDatabaseLocationFormat, name, server);
						}
					}

					if (String.IsNullOrEmpty(databaseLocation))
					{
						databaseLocation = Resources.Language.LotusNotesDatabaseLocationNotAvailable;
					}
				}

				return databaseLocation;
			}
		}

		/// <summary>
		/// A value indicating whether to perform shared calendar synchronization
		/// for with corresponding Lotus Notes sync session.
		/// </summary>
		public bool SyncSharedCalendars
		{
			get
			{
				return (EnableSharedCalendarSyncSetting && LotusNotesSettings != null)
					? LotusNotesSettings.SyncSharedCalendars : false;
			}
			set
			{
				if (EnableSharedCalendarSyncSetting && LotusNotesSettings != null)
				{
					LotusNotesSettings.SyncSharedCalendars = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Initializes and accesses the command used to select Lotus Notes ini file for this synchronization.
		/// The command would do nothing, if user-interface is supposed to prevent setting a custom ini file for the component.
		/// </summary>
		public CommandBase BrowseIniFileCommand { get; private set; }

		/// <summary>
		/// Initializes and accesses the command used to select Lotus Notes database file to be used for synchronization.
		/// The command would do nothing, if user-interface is supposed to prevent setting a custom database file for the component.
		/// </summary>
		public CommandBase BrowseDatabaseFileCommand { get; private set; }
		#endregion

		#region Construction
		/// <summary>
		/// Constructor for the options page. Initialize must be called before the settings are
		/// usable.
		/// </summary>
		internal LotusNotesSettingViewModel(Endpoint endpoint, PiCategory category)
		{
			_component = category;
			_endpoint = endpoint;
			IsValid = true;
			IsTranslatorInteraction = false;
		}

		/// <summary>
		/// <see cref="TranslatorSettingViewModel.Initialize">See base <see cref="TranslatorSettingViewModel.Initialize" /> for more information.</see>
		/// </summary>
		public override void Initialize(IAdvancedSynchConfiguration configBase)
		{
			base.Initialize(configBase);

			// paranoid check:
			// associated configuration should represent corresponding configuration/category.
			if (_component != configBase.Component || _endpoint != configBase.TargetEndpoint)
			{
				throw new InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
			}

			LotusNotesSettings = configBase.GetTranslatorSettingsData() as LotusNotesSettings;
			IsInitialized = (null != LotusNotesSettings);

			EnableIniFileLocationSetting = true;
			EnableDbLocationSetting = true;
			EnablePasswordSetting = true;
			EnableSharedCalendarSyncSetting = false;
			
			// db file location is enabled only for associated Lotus Notes databases
			EnableDbLocationSetting = (_component == PiCategory.NotesDb);

			CreateCommandHandlers();
		}

		/// <summary>
		/// Constructor for the credential prompt. It wraps an existing settings object directly,
		/// without calling Initialize.
		/// </summary>
		internal LotusNotesSettingViewModel(
			LotusNotesSettings lotusNotesSettings,
			bool enableIniFileLocationSetting,
			bool enableDbLocationSetting,
			bool enablePasswordSetting)
		{
			LotusNotesSettings = lotusNotesSettings;
			IsInitialized = (null != LotusNotesSettings);

			IsValid = true;
			IsTranslatorInteraction = true;

			EnableIniFileLocationSetting = enableIniFileLocationSetting;
			EnableDbLocationSetting = enableDbLocationSetting;
			EnablePasswordSetting = enablePasswordSetting;
			EnableSharedCalendarSyncSetting = false;

			CreateCommandHandlers();
		}

		private void CreateCommandHandlers()
		{
			ApplyCommand = new CommandBase(ApplyChanges);
			CancelCommand = new CommandBase(CancelChanges);
			BrowseIniFileCommand = new CommandBase(BrowseIniFile, CanChangeIniFile);
			BrowseDatabaseFileCommand = new CommandBase(BrowseDatabaseFile, CanChangeDatabaseFile);
		}

		/// <summary>
		/// Validates whether UI control should allow to select Notes ini file to be used.
		/// </summary>
		/// <returns>A boolean value: 'true', if user can select Notes ini file, 'false' otherwise.</returns>
		internal bool CanChangeIniFile(object parameter)
		{
			return EnableIniFileLocationSetting && (LotusNotesSettings != null);
		}

		/// <summary>
		/// Popup file system explorer UI control to allow a user to select Notes ini file to be used.
		/// </summary>
		internal void BrowseIniFile(object parameter)
		{
			if (EnableIniFileLocationSetting && LotusNotesSettings != null)
			{
				// Wait blocks until the dialog has closed, so the notifications below reflect the
				// user's choice.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
				{
					OpenFileDialog fileBrowser = new OpenFileDialog();

					fileBrowser.CheckFileExists = true;
					fileBrowser.CheckPathExists = true;
					fileBrowser.Filter = Resources.Language.LotusNotesIniFileFilter;
					fileBrowser.Multiselect = false;
					fileBrowser.Title = Resources.Language.BrowseLotusNotesIniFile;

					if (File.Exists(NotesIniFilePath))
					{
						fileBrowser.InitialDirectory = Path.GetDirectoryName(NotesIniFilePath);
						fileBrowser.FileName = Path.GetFileName(NotesIniFilePath);
					}

					bool? dialogResult = fileBrowser.ShowDialog(SyncWindowUtility.GetActiveWindow());

					// Only a confirmed dialog returns true; cancel or close yields false or null.
					if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
					{
						// IsModified configuration flag is set indirectly via this assignment.
						NotesIniFilePath = fileBrowser.FileName;
					}
				}, null).Wait();

				OnPropertyChanged("NotesIniFilePath");
				OnPropertyChanged("DatabaseLocation");
			}
		}

		/// <summary>
		/// Validates whether UI control should allow to select Notes database to be used with the synchronization.
		/// </summary>
		/// <returns></returns>
		internal bool CanChangeDatabaseFile(object parameter)
		{
			return EnableDbLocationSetting && LotusNotesSettings != null &&
				(IsTranslatorInteraction || LotusNotesSettings.PiCategory == PiCategory.NotesDb);
		}

		/// <summary>
		/// Popup file system explorer UI control to allow a user to select Lotus Notes database to be used with the synchronization.
		/// </summary>
		internal void BrowseDatabaseFile(object parameter)
		{
			if (EnableDbLocationSetting && LotusNotesSettings != null)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
				{
					OpenFileDialog fileBrowser = new OpenFileDialog();

					fileBrowser.CheckFileExists = true;
					fileBrowser.CheckPathExists = true;
					fileBrowser.Filter = LotusNotesSettings.DatabaseBrowseDialogFilter;
					fileBrowser.Multiselect = false;
					fileBrowser.Title = Resources.Language.BrowseLotusNotesDatabaseFile;

					// get starting directory
					fileBrowser.InitialDirectory = LotusNotesSettings.LocalDataDirectory;

					bool? dialogResult = fileBrowser.ShowDialog(SyncWindowUtility.GetActiveWindow());

					if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
					{
						LotusNotesSettings.DatabaseFile = fileBrowser.FileName;

						// The settings setter may refuse the file. Reading the value back detects
						// a rejected choice.
						if (LotusNotesSettings.DatabaseFile != fileBrowser.FileName)
						{
							// Database file was not applied, prompt the user with error dialog
							DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
							DesktopDialogWindow selectDatabaseFileError = new DesktopDialogWindow(viewModel);

							// Title bar header
							viewModel.MessageText = Resources.Language.BrowseLotusNotesDatabaseFile;

							// Error message
							viewModel.ExplanationText = Resources.Language.BrowseLotusNotesDatabaseFileError;

							// Error icon
							viewModel.Image = "/CalneVio.Common;component/Resources/error.png";

							// Show the dialog
							selectDatabaseFileError.Owner = SyncWindowUtility.GetActiveWindow();
							selectDatabaseFileError.ShowDialog();
						}

						IsModified = true;
					}
				}, null).Wait();

				OnPropertyChanged("DatabaseLocation");
			}
		}
		#endregion

		#region TranslatorSettingViewModel members
		/// <summary>
		/// <see cref="TranslatorSettingViewModel.ValidateSettings">See base <see cref="TranslatorSettingViewModel.ValidateSettings()" /> for more information.</see>
		/// </summary>
		public override bool ValidateSettings(ref string errorMessage, ref string errorDetails)
		{
			// Error texts are set only on failure; on success, the ref arguments are left
			// untouched.
			bool isValid = ValidateCredentials();
			if (!isValid)
			{
				errorMessage = Resources.Language.ServiceCredentialsInvalid;
				errorDetails = Resources.Language.OperationFailedCredentialsRequired;
			}

			return isValid;
		}

		/// <summary>
		/// Provides means to test Lotus Notes sync settings for validity.
		/// This method provides a method access semantics that are more adequate than <see cref="ValidateSettings()" />.
		/// </summary>
		/// <returns>A boolean value: 'true' if settings are valid, 'false' otherwise</returns>
		public bool ValidateCredentials()
		{
			bool isValid = false;

			if (LotusNotesSettings != null)
			{
				// Pending password edits are pushed first, so the validity check sees what the
				// user typed.
				ApplyCredentialChanges();

				isValid = LotusNotesSettings.IsPasswordValid;

				if (!isValid)
				{
					// In case there is no password set in the binary format, prompt the user to enter the
					// Notes password.  Upon entry, validate the input against the Lotus Notes id file.  Repeatedly,
					// prompt the user with the dialog until a valid ID file password is entered or the user
					// chooses to interupt the sync via the Cancel button.
					LotusNotesSettingViewModel translatorCredential = new LotusNotesSettingViewModel(
						LotusNotesSettings,
						enableIniFileLocationSetting: false,
						enableDbLocationSetting: false,
						enablePasswordSetting: true);

					string syncMessageTitle = string.Format(Resources.Language.TranslatorCredentialPromptHeadline,
						OrganizerModel.GetEndPointNames(Endpoint.HostDevice));
					string syncMessageExplanation = string.Format(Resources.Language.TranslatorCredentialPromptDescription,
						OrganizerModel.GetEndPointNames(Endpoint.HostDevice));

					string title = Resources.Language.TranslatorInteractionWindowTitle;
					TranslatorInteractionViewModel interactionViewModel = new TranslatorInteractionViewModel(title, 
						syncMessageTitle, syncMessageExplanation, translatorCredential);

					bool cancelled = false;

					// Repeats until the password is valid or the user declines to retry.
					while (!isValid && !cancelled)
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
						{
							TranslatorInteractionView view = new TranslatorInteractionView(interactionViewModel);
							view.Owner = SyncWindowUtility.GetActiveWindow();
							view.ShowDialog();
						}, null);

						// Cancel in the prompt ends validation as a failure without showing the
						// error dialog.
						if (LotusNotesSettings.IsCanceled)
						{
							return false;
						}

						isValid = LotusNotesSettings.IsPasswordValid;

						if (!isValid)
						{
							Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
							{
								DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel);
								DesktopDialogWindow loginDialog = new DesktopDialogWindow(viewModel);

								// Title bar header
								viewModel.MessageText = Resources.Language.ServiceCredentialsInvalid;

								// Error message
								viewModel.ExplanationText = Resources.Language.SyncOptionErrorDescription;

								// Error icon
								viewModel.Image = "/CalneVio.Common;component/Resources/error.png";

								// Show the dialog
								loginDialog.Owner = SyncWindowUtility.GetActiveWindow();
								loginDialog.ShowDialog();

								// Ok will retry. Cancel will close.
								cancelled = !(viewModel.Result == MessageBoxResult.OK);
							}, null);
						}
					}
				}
			}

			return isValid;
		}

		private void ApplyCredentialChanges()
		{
			// Apply the password change to the setting object.
			if (LotusNotesSettings != null && IsModified && _modifiedPassword != null && _modifiedPassword != LotusNotesSettings.Password)
			{
				LotusNotesSettings.Password = _modifiedPassword;
			}
		}

		private void ApplyChanges(object parameter)
		{
			if (LotusNotesSettings != null && IsModified)
			{
				ApplyCredentialChanges();
				// Credentials are applied before Save so that the edited password is included in
				// what gets saved.
				LotusNotesSettings.Save();
			}
		}

		private void CancelChanges(object parameter)
		{
			if (LotusNotesSettings != null)
			{
				// Discarding is delegated to the settings object, even when nothing was modified.
				LotusNotesSettings.Cancel();
				_modifiedPassword = null;
				IsModified = false;
			}
		}
		#endregion
	}
}
