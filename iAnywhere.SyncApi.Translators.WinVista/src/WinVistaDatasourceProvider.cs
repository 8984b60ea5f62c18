/*
 * Wires the WinVista translator's data-source settings into the Sync API configuration layer. The
 * constructor builds a contract provider, which in turn builds the profile and general providers,
 * and fetches this profile's config data-source info and the shared preferences manager from the
 * SyncObject singleton. CalendarFileName reads and writes the calendar location as profile text
 * under the translator's short name and this profile's id. Save persists the validated config info
 * and reports the native error code.
 */
namespace iAnywhere.SyncApi.Translators.WinVista
{
    using System;

    using iAnywhere.SyncApi.Configuration;
    using iAnywhere.SyncApi.DataSources;
    using Internal;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provider class for managing configurations related software.
    /// </summary>
    [ComVisible(false)]
    public class WinVistaDatasourceProvider : DatasourceProvider
    {
        /// <summary>
        /// Supplies the ProfileId that keys the calendar preference reads and writes below.
        /// </summary>
        private WinVistaContractProvider _winVistaContractProvider;
        private ConfigDataSourceInfo _configDataSourceInfo;
        private PreferencesManager preferenceManager;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="profileId"> A <see cref="System.Int32"/></param>
        /// <param name="contractId">A <see cref="System.Int32"/></param>
        public WinVistaDatasourceProvider(int profileId, int contractId, int appId) : base(profileId, contractId, appId)
        {
            _winVistaContractProvider = new WinVistaContractProvider(profileId, contractId);
            // Keyed by profile, contract, app and the translator's short name; Save writes back
            // through this object.
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId, TransConsts.TranslatorShortName);
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }

        /// <summary>
        /// Gets the Contract provider object
        /// </summary>
        public WinVistaContractProvider ContractProvider
        {
            get
            {
                return _winVistaContractProvider;
            }
        }

        /// <summary>
        /// Gets or sets the calendar file location
        /// </summary>
        public string CalendarFileName
        {
            get
            {
                string pref = "";
                preferenceManager.GetProfileText(TransConsts.TranslatorShortName, _winVistaContractProvider.ProfileId,
                    PreferenceXpathsInternal.PREFMAN_XPATH_PREF_WINVISTA_CAL_FILENAME, ref pref);

                // A missing or empty preference falls back to the Windows Calendar folder under
                // local application data. The fallback is not stored, so it is rebuilt on every
                // read.
                if (String.IsNullOrEmpty(pref))
                    pref = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows Calendar\\Calendars";

                return pref;
            }
            set
            {
                // The preferences file is written to disk only when SetProfileText reports true.
                if (preferenceManager.SetProfileText(TransConsts.TranslatorShortName, _winVistaContractProvider.ProfileId,
                      PreferenceXpathsInternal.PREFMAN_XPATH_PREF_WINVISTA_CAL_FILENAME, value,
                      false))
                {
                    preferenceManager.Save(TransConsts.TranslatorShortName);
                }
            }
        }

        /// <summary>
        /// Save configuration
        /// </summary>
        /// <returns>An <see cref="System.Int32"/></returns>
        public int Save()
        {
            int nativeError;
            string errMess;
            _configDataSourceInfo.SaveValidatedConfigInfo("", out nativeError, out errMess);

            // Failures are only traced; WinVistaDatasourcePreferenceGroup.SavePreferenceGroup
            // ignores the returned code.
            if (nativeError != 0)
                System.Diagnostics.Trace.WriteLine("WinVistaDatasourceProvider:Save - SaveValidatedConfigInfo failed with error: " + errMess);

            // Zero means success; any other value is the native error code.
            return nativeError;
        }
    }
}
