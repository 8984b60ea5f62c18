using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using System;

namespace CalneVio.DataSync.Organizer.ViewModel
{
	/// <summary>
	/// An user-interface component defining
	/// associated Outlook component advanced options.
	/// </summary>
	internal class OutlookSettingViewModel : TranslatorSettingViewModel
	{
		#region Properties
		private OutlookSettings SettingsDataObject { get; set; }

		/// <summary>
		/// Constructor for the options page. Initialize must be called before the settings are
		/// usable.
		/// </summary>
		public OutlookSettingViewModel(Endpoint endpoint, PiCategory category)
		{
			_component = category;
			_endpoint = endpoint;
			IsValid = true;
		}

		/// <summary>
		/// Constructor for the profile prompt. It wraps the caller's settings object, so a
		/// selection made there lands on the shared object.
		/// </summary>
		public OutlookSettingViewModel(OutlookSettings outlookSettings)
		{
			SettingsDataObject = outlookSettings;
			IsInitialized = (null != SettingsDataObject);

			IsValid = true;

			CreateCommandHandlers();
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

			SettingsDataObject = configBase.GetTranslatorSettingsData() as OutlookSettings;
			IsInitialized = (null != SettingsDataObject);

			CreateCommandHandlers();
		}

		/// <summary>
		/// Accesses the list of Outlook profiles available in this PC to be presented as options for synchronization the user could perform.
		/// </summary>
		public List<string> OutlookProfiles
		{
			get { return (SettingsDataObject != null) ? SettingsDataObject.AvailableOutlookProfiles : null; }
		}

		private string _originalOutlookProfile;
		private string _selectedOutlookProfile;

		/// <summary>
		/// An user-interface accessor to the actual Outlook profile selection to be used during the Outlook synchronization,
		/// as it is assigned by Outlook data provider.
		/// </summary>
		public string SelectedOutlookProfile
		{
			get
			{
				if (VerifyInitialized())
				{
					// A null field means the profile has not been resolved yet, so it is resolved
					// on first read.
					if (_selectedOutlookProfile == null)
					{
						InitializeSelectedOrDefaultOutlookProfile();
					}
					return _selectedOutlookProfile;
				}
				// Empty string, not null, when the view model is not initialized.
				return string.Empty;
			}
			set
			{
				if (VerifyInitialized())
				{
					_selectedOutlookProfile = value;
					IsModified = true;
				}
			}
		}
		#endregion

		#region TranslatorSettingViewModel members

		private void CreateCommandHandlers()
		{
			ApplyCommand = new CommandBase(ApplyChanges);
			CancelCommand = new CommandBase(CancelChanges);
		}

		/// <summary>
		/// Provides means to initialize the Outlook profile to be selected for the synchronization in client-consumable manner.
		/// That should include a combination of:
		/// - getting value from the underlying settings
		/// - looking into registry to determine what Outlook profiles are available
		/// - auto-applying first Outlook profile if only one is available in system configuration
		/// - getting the default Outlook profile from system configuration, if none was previously selected - and not available
		/// </summary>
		/// <returns>'true', if Outlook profile is determined and becomes immediately available, 'false' otherwise.</returns>
		private bool InitializeSelectedOrDefaultOutlookProfile()
		{
			if (SettingsDataObject != null)
			{
				bool outlookProfileValid = !String.IsNullOrEmpty(SettingsDataObject.SelectedOutlookProfile);

				if (!outlookProfileValid)
				{
					if (SettingsDataObject.AvailableOutlookProfiles != null)
					{
						// Keeps the first recorded original, so repeated calls do not overwrite
						// it.
						_originalOutlookProfile = _originalOutlookProfile ?? SettingsDataObject.SelectedOutlookProfile;

						// Proposes the system default and marks the view model as modified, so a
						// later apply pushes the proposal to the settings.
						_selectedOutlookProfile = SettingsDataObject.DefaultOutlookProfile;
						IsModified = true;

						// With exactly one profile available, it is chosen and committed
						// immediately. For example, a single profile named A becomes the selected
						// profile without any prompt.
						if (SettingsDataObject.AvailableOutlookProfiles.Count == 1)
						{
							_selectedOutlookProfile = SettingsDataObject.AvailableOutlookProfiles[0];
							ApplyOutlookProfileChanges();

							outlookProfileValid = !String.IsNullOrEmpty(SettingsDataObject.SelectedOutlookProfile);
						}
						OnPropertyChanged("SelectedOutlookProfile");
					}
				}
				else
				{
					_selectedOutlookProfile = SettingsDataObject.SelectedOutlookProfile;
					_originalOutlookProfile = _selectedOutlookProfile;
				}

				return outlookProfileValid;
			}

			return false;
		}

		/// <summary>
		/// <see cref="TranslatorSettingViewModel.ValidateSettings">See base <see cref="TranslatorSettingViewModel.ValidateSettings" /> for more information.</see>
		/// </summary>
		public override bool ValidateSettings(ref string errorMessage, ref string errorDetails)
		{
			bool isValid = false;

			if (VerifyInitialized())
			{
				isValid = ValidateOutlookProfile();

				if (!isValid)
				{
					errorMessage = Resources.Language.OutlookProfileErrorHeadline;
					errorDetails = Resources.Language.OutlookProfileErrorDescription;
				}
			}

			return isValid;
		}

		/// <summary>
		/// Provides means to test Outlook sync settings for validity
		/// in terms whether the Outlook profile could be determined for synchronization or not.
		/// </summary>
		/// <returns>A boolean value: 'true' if Outlook profile is set, 'false' otherwise</returns>
		public bool ValidateOutlookProfile()
		{
			bool isValid = false;

			if (SettingsDataObject != null)
			{
				// explicitly set the Outlook profile data related to this settings object
				ApplyOutlookProfileChanges();

				// if the Outlook profile is not available, prompt for it
				isValid = !String.IsNullOrEmpty(SettingsDataObject.SelectedOutlookProfile);
				if (!isValid)
				{
					// With no profiles available at all, prompting is pointless, so an error is
					// shown and validation fails.
					if (SettingsDataObject.AvailableOutlookProfiles == null || SettingsDataObject.AvailableOutlookProfiles.Count == 0)
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
						{
							DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
							DesktopDialogWindow outlookProfileError = new DesktopDialogWindow(viewModel);
							viewModel.MessageText = Resources.Language.OutlookProfileErrorHeadline;
							viewModel.ExplanationText = Resources.Language.OutlookProfileUnavailableErrorDescription;
							viewModel.Image = "/CalneVio.Common;component/Resources/error.png";
							outlookProfileError.Owner = SyncWindowUtility.GetActiveWindow();
							outlookProfileError.ShowDialog();
						}, null);

						return false;
					}

					OutlookSettingViewModel translatorCredential = new OutlookSettingViewModel(this.SettingsDataObject);

					string syncMessageTitle = Resources.Language.OutlookProfilePromptHeadline;
					string syncMessageExplanation = Resources.Language.OutlookProfilePromptDescription;

					string title = Resources.Language.TranslatorInteractionWindowTitle;

					TranslatorInteractionViewModel interactionViewModel = new TranslatorInteractionViewModel(title,
						syncMessageTitle, syncMessageExplanation, translatorCredential);
					bool cancelled = false;

					while (!isValid && !cancelled)
					{
						// Clears a cancel flag left over from an earlier pass, so that only a
						// cancel in this prompt ends the loop.
						SettingsDataObject.IsCanceled = false;

						Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
						{
							TranslatorInteractionView view = new TranslatorInteractionView(interactionViewModel);
							view.Owner = SyncWindowUtility.GetActiveWindow();
							view.ShowDialog();
						}, null);

						if (SettingsDataObject.IsCanceled)
						{
							return false;
						}

						isValid = !String.IsNullOrEmpty(SettingsDataObject.SelectedOutlookProfile);
						if (!isValid)
						{
							Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.SendOrPostCallback)delegate
							{
								DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel);
								DesktopDialogWindow confirmationDialog = new DesktopDialogWindow(viewModel);
								viewModel.MessageText = Resources.Language.OutlookProfileErrorHeadline;
								viewModel.ExplanationText = Resources.Language.OutlookProfileErrorDescription;
								viewModel.Image = "/CalneVio.Common;component/Resources/error.png";
								confirmationDialog.Owner = SyncWindowUtility.GetActiveWindow();
								confirmationDialog.ShowDialog();

								// Ok will retry. Cancel will close.
								cancelled = !(viewModel.Result == MessageBoxResult.OK);
							}, null);

						}
						else
						{
							// Save the new selection locally. This will allow interruptions in sync service
							// to reference the prior selection properly.
							_selectedOutlookProfile = SettingsDataObject.SelectedOutlookProfile;
							_originalOutlookProfile = _selectedOutlookProfile;
							IsModified = false;
						}
					}
				}
			}

			return isValid;
		}

		private void ApplyOutlookProfileChanges()
		{
			// The profile is pushed only when it was edited and differs from the original.
			// Afterwards the original is re-read from the settings, so it records what the
			// settings actually accepted.
			if (SettingsDataObject != null && IsModified && _selectedOutlookProfile != _originalOutlookProfile)
			{
				SettingsDataObject.SetOutlookProfile(_selectedOutlookProfile);
				_originalOutlookProfile = SettingsDataObject.SelectedOutlookProfile;
			}
		}

		private void ApplyChanges(object parameter)
		{
			if (VerifyInitialized() && SettingsDataObject != null && IsModified)
			{
				ApplyOutlookProfileChanges();
				// The profile change is applied before Save so that the selection is included in
				// what gets saved.
				SettingsDataObject.Save();
			}
		}

		private void CancelChanges(object parameter)
		{
			if (SettingsDataObject != null)
			{
				SettingsDataObject.Cancel();
				_selectedOutlookProfile = _originalOutlookProfile;
				IsModified = false;
				OnPropertyChanged("SelectedOutlookProfile");
			}
		}
		#endregion
	}
}
