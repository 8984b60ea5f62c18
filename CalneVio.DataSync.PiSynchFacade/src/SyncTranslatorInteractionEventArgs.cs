using System;
using System.Linq;

using iA = iAnywhere.SyncApi;
using LtNts4Names = iAnywhere.SyncApi.Translators.LtNts4;
using WinVistaNames = iAnywhere.SyncApi.Translators.WinVista;
using GrpWseNames = iAnywhere.SyncApi.Translators.GrpWse;
using ConfigComponent = iAnywhere.SyncApi.Configuration;

namespace CalneVio.DataSync.PiSynchFacade
{
	/// <summary>
	/// Class used to return interaction events from translator to the UI thread.
	/// The semantics of a "event args" class is only conceptually valid here.
	/// As it is neither synchronous nor asynchronous.
	/// </summary>
	public class SyncTranslatorInteractionEventArgs : EventArgs
	{
		#region Inner types

		/// <summary>
		/// Lists the possible responses the ASIB may give to the translator when an interaction is made.
		/// </summary>
		public enum InteractionResult
		{
			/// <summary>
			/// Values start at 1, so a default of zero is not a valid result.
			/// </summary>
			Okay = 1, Cancel, Abort, Retry, Ignore, Yes, No
		}

		/// <summary>
		/// These are the different sub types of interactions the ASIB must handle.
		/// </summary>
		public enum InteractionType
		{
			CredentialRequest,
			DataSourceChangeRequest,
			SpecialSettingChangeRequest,

			// Names the organizer uses.
			SettingRetrievalError = CredentialRequest, DataSplitRestoreRequest = SpecialSettingChangeRequest,
		}

		/// <summary>
		/// Allowed credential sets the ASIB can request from the user.
		/// </summary>
		public enum CredentialType
		{
			UserNameAndPassword,
			PasswordOnly
		}

		/// <summary>
		/// Special settings that can be queried from users.
		/// </summary>
		public enum SpecialSettingType
		{
			LotusNotesIni,
			NotesSetup = LotusNotesIni
		}

		#endregion

		#region Interanl Settings

		internal iA.SyncObject SdkSyncObject { get; private set; }

		internal iA.BeginInteractionEventArgs SdkInteractionArgs { get; private set; }

		internal ConfigComponent.PreferenceGroupComponent SdkPreferenceGroup { get; private set; }

		#endregion

		#region Public Settings

		/// <summary>
		/// Returns the endpoint (vendor product platform) that is making the interaction request.
		/// </summary>
		public Endpoint? RequestingEndpoint { get; private set; }

		/// <summary>
		/// Retrieve the requested interaction type.
		/// </summary>
		public InteractionType? RequestedInteraction { get; private set; }

		/// <summary>
		/// If the requested interaction was for a requests for user credentials, then retrieve the specific request here.
		/// </summary>
		public CredentialType? RequestedCredential { get; private set; }

		/// <summary>
		/// If the requested interaction is for a special authentication setting, retrieve the request here.
		/// </summary>
		public SpecialSettingType? RequestedSetting { get; private set; }

		/// <summary>
		/// If the requested transaction is for a synchronizable datasource, this property retrieves the internal
		/// data storz device configuration profile id within which the datasource resides.
		/// </summary>
		public int? AssociatedSyncProfileId { get; private set; }

		/// <summary>
		/// If the requested transaction is for a synchronizable datasource, this property retrieves the internal
		/// datastore device definition contract id within which the datasource resides.
		/// </summary>
		public int? AssociatedSyncContractId { get; private set; }

		/// <summary>
		/// If the requested transaction is for a synchronizable datasource, this property retrieves the internal
		/// application id within which the datasource resides.
		/// </summary>
		public int? AssociatedSyncAppId { get; private set; }

		/// <summary>
		/// Returns all translator specific user interaction request settings in context of the vendor specific UI elements
		/// to be retrieved.
		/// </summary>
		public TranslatorSettingsData TranslatorSettings { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Parses the SDK args and classify them per the given product supplied translator.
		/// </summary>
		internal SyncTranslatorInteractionEventArgs(iA.SyncObject syncObject, iA.BeginInteractionEventArgs eventArgs)
		{
			SdkSyncObject = syncObject;
			SdkInteractionArgs = eventArgs;

			// The translator's module id picks the parser; an unknown module only logs, leaving
			// every property null.
			if (eventArgs.ModuleId == LtNts4Names.TransConsts.TranslatorShortName)
			{
				ParseLotusNotesInteractionArgs(eventArgs);
			}
			else if (eventArgs.ModuleId == WinVistaNames.TransConsts.TranslatorShortName)
			{
				ParseWindowsNativeAppInteractionArgs(eventArgs);
			}
			else if (eventArgs.ModuleId == GrpWseNames.TransConsts.TranslatorShortName)
			{
				ParseGroupWiseAppInteractionArgs(eventArgs);
			}
			else
			{
				string additionalMessage = "ModuleId: " + eventArgs.ModuleId;
				additionalMessage += " InteractionId: " + eventArgs.InteractionId;
				LogService.Logger.ErrorFormat("Unhandled interaction event. {0}", additionalMessage);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Retrieves profile, contract and app id info from translator supplied args
		/// </summary>
		private void GetDataSourceAccessInfo(iA.BeginInteractionEventArgs eventArgs)
		{
			// Ids default to zero so a missing parameter still gives a usable value below, which
			// is then passed on as zero.
			AssociatedSyncProfileId = 0;
			AssociatedSyncContractId = 0;
			AssociatedSyncAppId = 0;

			// The SDK marks an absent parameter with Missing.Value, so it is checked before the
			// cast to int.
			if (eventArgs.ValueParameter1 != System.Reflection.Missing.Value)
			{
				AssociatedSyncProfileId = (int)eventArgs.ValueParameter1;
			}
			else
			{
				LogService.Logger.ErrorFormat("Missing profile ID for {0} datasource interaction", eventArgs.ModuleId);
			}

			if (eventArgs.ValueParameter2 != System.Reflection.Missing.Value)
			{
				AssociatedSyncContractId = (int)eventArgs.ValueParameter2;
			}
			else
			{
				LogService.Logger.ErrorFormat("Missing contract ID for {0} datasource interaction", eventArgs.ModuleId);
			}

			if (eventArgs.ValueParameter3 != System.Reflection.Missing.Value)
			{
				AssociatedSyncAppId = (int)eventArgs.ValueParameter3;
			}
			else
			{
				LogService.Logger.ErrorFormat("Missing app ID for {0} datasource interaction", eventArgs.ModuleId);
			}
		}

		private void ParseLotusNotesInteractionArgs(iA.BeginInteractionEventArgs eventArgs)
		{
			RequestingEndpoint = Endpoint.LotusNotes;

			if (eventArgs.InteractionId == LtNts4Names.Interaction.Password)
			{
				RequestedInteraction = InteractionType.CredentialRequest;
				RequestedCredential = CredentialType.PasswordOnly;

				ConfigComponent.PreferenceGroupComponent pgLtNts = new LtNts4Names.LtNts4PasswordPreferenceGroup();
				pgLtNts.Initialize();

				// The decorator ties the preference group to these event args, so saving or
				// cancelling it answers this interaction.
				SdkPreferenceGroup = new ConfigComponent.InteractionDecorator(pgLtNts, eventArgs);
			}
			else if (eventArgs.InteractionId == LtNts4Names.Interaction.IniLocation)
			{
				RequestedInteraction = InteractionType.SpecialSettingChangeRequest;
				RequestedSetting = SpecialSettingType.LotusNotesIni;

				ConfigComponent.PreferenceGroupComponent pgLtNts = new LtNts4Names.LtNts4IniLocationPreferenceGroup();
				pgLtNts.Initialize();

				SdkPreferenceGroup = new ConfigComponent.InteractionDecorator(pgLtNts, eventArgs);
			}
			else if (eventArgs.InteractionId == LtNts4Names.Interaction.DataSources)
			{

				RequestedInteraction = InteractionType.DataSourceChangeRequest;

				GetDataSourceAccessInfo(eventArgs);

				ConfigComponent.PreferenceGroupComponent pgLtNts = new LtNts4Names.LtNts4DatasourcePreferenceGroup();
				// The three ids are always set by GetDataSourceAccessInfo just above, so reading
				// Value cannot throw here.
				pgLtNts.Initialize(AssociatedSyncProfileId.Value, AssociatedSyncContractId.Value, AssociatedSyncAppId.Value);

				SdkPreferenceGroup = new ConfigComponent.InteractionDecorator(pgLtNts, eventArgs);
			}

			// Some whole interactions do not need settings, so allow null.
			if (SdkPreferenceGroup != null)
			{
				object provider = SdkPreferenceGroup.GetDataProvider();

				if (provider is LtNts4Names.LtNts4DatasourceProvider)
				{
					this.TranslatorSettings = new LotusNotesSettings((LtNts4Names.LtNts4DatasourceProvider)provider);
				}
				else if (provider is LtNts4Names.LtNts4GeneralProvider)
				{
					this.TranslatorSettings = new LotusNotesSettings((LtNts4Names.LtNts4GeneralProvider)provider);
				}
			}
		}

		private void ParseWindowsNativeAppInteractionArgs(iA.BeginInteractionEventArgs eventArgs)
		{
			RequestingEndpoint = Endpoint.Vista;

			if (eventArgs.InteractionId == WinVistaNames.Interaction.DataSources)
			{
				RequestedInteraction = InteractionType.DataSourceChangeRequest;

				GetDataSourceAccessInfo(eventArgs);

				ConfigComponent.PreferenceGroupComponent pgLtNts = new WinVistaNames.WinVistaDatasourcePreferenceGroup();
				pgLtNts.Initialize(AssociatedSyncProfileId.Value, AssociatedSyncContractId.Value, AssociatedSyncAppId.Value);

				SdkPreferenceGroup = new ConfigComponent.InteractionDecorator(pgLtNts, eventArgs);
			}

			if (SdkPreferenceGroup != null)
			{
				object provider = SdkPreferenceGroup.GetDataProvider();

				if (provider is WinVistaNames.WinVistaDatasourceProvider)
				{
					this.TranslatorSettings = new WinNativeAppSettings((WinVistaNames.WinVistaDatasourceProvider)provider);
				}
				else if (provider is WinVistaNames.WinVistaGeneralProvider)
				{
					this.TranslatorSettings = new WinNativeAppSettings((WinVistaNames.WinVistaGeneralProvider)provider);
				}
			}
		}


		private void ParseGroupWiseAppInteractionArgs(iA.BeginInteractionEventArgs eventArgs)
		{
			RequestingEndpoint = Endpoint.GroupWise;

			if (eventArgs.InteractionId == GrpWseNames.Interaction.Password)
			{
				RequestedInteraction = InteractionType.CredentialRequest;

				// GroupWise password requests also carry profile, contract and app ids, unlike the
				// Lotus Notes password request.
				GetDataSourceAccessInfo(eventArgs);

				ConfigComponent.PreferenceGroupComponent pgGrpWs = new GrpWseNames.GrpWsePasswordPreferenceGroup();
				pgGrpWs.Initialize();

				SdkPreferenceGroup = new ConfigComponent.InteractionDecorator(pgGrpWs, eventArgs);
			}

			if (SdkPreferenceGroup != null)
			{
				object provider = SdkPreferenceGroup.GetDataProvider();

				if (provider is GrpWseNames.GrpWseGeneralProvider)
				{
					// The general provider stuffs its profile provider to create a new session when Find() is called (this is ugly).
					// so the runtime type of the general provider is not a profile provider, we must construct one ourselves.
					GrpWseNames.GrpWseProfileProvider profileProvider = new GrpWseNames.GrpWseProfileProvider((GrpWseNames.GrpWseGeneralProvider)provider);
					this.TranslatorSettings = new GroupWiseSettings(profileProvider);
				}
				else if (provider is GrpWseNames.GrpWseProfileProvider)
				{
					this.TranslatorSettings = new GroupWiseSettings((GrpWseNames.GrpWseProfileProvider)provider);
				}
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Callers must call this method to formally complete the processing of this interaction request.
		/// Otherwise, the managed Sync SDK thread will remain suspended, awaiting for them to do so.
		/// </summary>
		public void Finish()
		{
			// Saving or cancelling follows the user's choice on the settings object; with a
			// preference group set, TranslatorSettings must not be null.
			if (SdkPreferenceGroup != null)
			{
				if (this.TranslatorSettings.IsCanceled)
				{
					SdkPreferenceGroup.CancelPreferenceGroupChanges();
				}
				else
				{
					SdkPreferenceGroup.SavePreferenceGroup();
				}
			}

			// SdkInteractionArgs is set in the constructor from the SDK supplied event args.
			if (SdkInteractionArgs != null)
			{
				if (this.TranslatorSettings != null && this.TranslatorSettings.IsCanceled)
				{
					// The return value must be set before signalling, since the waiting SDK thread
					// reads it once released.
					SdkInteractionArgs.ReturnValue = iA.SyncEventReturn.Cancel;
				}

				// Releases the suspended sync thread; it must run once for every interaction or
				// that thread stays blocked.
				SdkInteractionArgs.InteractionCompleteEvent.Set();
			}
		}

		#endregion
	}
}
