using System.Linq;

using WinVistaNames = iAnywhere.SyncApi.Translators.WinVista;

namespace CalneVio.DataSync.PiSynchFacade
{
	public class WinNativeAppSettings : TranslatorSettingsData
	{
		/// <summary>
		/// Set either by the provider constructor during an interaction or lazily on the sync
		/// thread otherwise.
		/// </summary>
		private WinVistaNames.WinVistaDatasourceProvider DatasourceProvider { get; set; }

		#region TranslatorSettingsData Overrides

		internal override string TranslatorName
		{
			get
			{
				return WinVistaNames.TransConsts.TranslatorShortName;
			}
		}

		#endregion

		#region Persistent Data Source Preferences

		/// <summary>
		/// Returns lazy instantiator to source info if necessary.
		/// </summary>
		private WinVistaNames.WinVistaDatasourceProvider DataSourcePreferences
		{
			get
			{
				// During a translator interaction the provider comes from the constructor and is
				// never created here, so it may stay null.
				if (DatasourceProvider == null && !IsTranslatorInteraction)
				{
					// Provider creation is queued and waited on so that it runs on the sync
					// thread, never on the caller's thread.
					_engine.EnqueueTaskSynchronous(
						delegate
						{
							DatasourceProvider = new WinVistaNames.WinVistaDatasourceProvider(ProfileId, ContractId, AppId);
						});
				}

				return DatasourceProvider;
			}
		}

		#endregion

		#region General Persistent Preferences
		private WinVistaNames.WinVistaGeneralProvider GeneralProvider { get; set; }

		private WinVistaNames.WinVistaGeneralProvider GeneralPreferences
		{
			get
			{
				if (GeneralProvider == null && !IsTranslatorInteraction)
				{
					_engine.EnqueueTaskSynchronous(
						delegate
						{
							GeneralProvider = new WinVistaNames.WinVistaGeneralProvider();
						});
				}

				return GeneralProvider;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		internal WinNativeAppSettings(SynchEngine engine, iAnywhere.SyncApi.SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
			:
			base(engine, syncObject_, configBase, profile)
		{
			// Providers are created later on the sync thread, not in this constructor.
			LogService.Logger.DebugFormat("Instantiate WinVista datasource provider for profile {0}, contract {1}", this.ProfileId, this.ContractId);

			// Note that we do not instantiate the datasource or general providers here.
			// This is because this constructor is called from the main PiSynchFacade thread.
			// Instantiation must take place on the SynchAPI thread (IsTranslatorInteraction is false).
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal WinNativeAppSettings(WinVistaNames.WinVistaDatasourceProvider dataSourceProvider)
			:
			base(null, null, 0, 0, 0, 0)
		{
			this.DatasourceProvider = dataSourceProvider;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal WinNativeAppSettings(WinVistaNames.WinVistaGeneralProvider generalProvider)
			:
			base(null, null, 0, 0, 0, 0)
		{
			this.GeneralProvider = generalProvider;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Persists to device.
		/// </summary>
		public override bool Save()
		{
			bool success = true;

			AccessProperty(delegate
			{
				// Both providers are saved even when the first fails; success is true only when
				// both saves succeed.
				if (GeneralPreferences != null)
				{
					success = GeneralPreferences.Save() && success;
				}
				if (DataSourcePreferences != null)
				{
					// The data source save reports success as zero, unlike the general provider's
					// boolean.
					success = (DataSourcePreferences.Save() == 0) && success;
				}
			});

			return success;
		}
		#endregion

		#region Translator Specific Settings
		/// <summary>
		/// Gets the file the calendar will be written to and read from.
		/// </summary>
		public string CalendarFileName
		{
			get
			{
				// An empty string is returned when no data source provider is available.
				string str = "";

				if (DataSourcePreferences != null)
				{
					AccessProperty(delegate { str = DataSourcePreferences.CalendarFileName; });
				}
				return str;
			}

			set
			{
				string str = value;
				// With no provider, the assigned value is silently dropped.
				if (DataSourcePreferences != null)
				{
					AccessProperty(delegate { DataSourcePreferences.CalendarFileName = str; });
				}
			}
		}

		/// <summary>
		/// Gets the calendar file browse dialog file type filters a.k.a file extensions supported by the translator.
		/// </summary>
		public string CalendarBrowseDialogFilter
		{
			get
			{
				string str = "";
				if (GeneralPreferences != null)
				{
					AccessProperty(delegate { str = GeneralPreferences.BrowseDialogFilter; });
				}
				return str;
			}

		}
		#endregion
	}
}
