/*
 * Wraps the Outlook and Lotus Notes translator preference providers behind plain properties for
 * the synch facade. Each provider is created lazily on first access through the engine's
 * EnqueueTaskSynchronous, and not at all while IsTranslatorInteraction is set; properties then
 * fall back to defaults (null for Outlook, empty string or false for Lotus Notes). Every provider
 * read or write goes through AccessProperty. The first Outlook DataSourcePreferences access builds
 * the general, profile, contract and datasource providers in that order, and Lotus Notes setters
 * record which provider changed so Save persists only those.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.IsolatedStorage;
using CalneVio.DataSync.PiSynchFacade;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Translators;
using iAnywhere.SyncApi.Translators.LtNts4;
using iAnywhere.SyncApi.Translators.MSOL;

public class OutlookSettings : TranslatorSettingsData
{
    internal override String TranslatorName { get { return iAnywhere.SyncApi.Translators.MSOL.TransConsts.TranslatorShortName; } }

    /// <summary>
    /// Backing stores for the lazy getters below; each stays null until its getter has built it.
    /// </summary>
    private MSOLDatasourceProvider DatasourceProvider { get; set; }

    /// <summary>
    /// The constructor argument ContractPreferences is evaluated inside the queued task, so that
    /// task may itself queue creation of the contract, profile and general providers. Returns null
    /// if IsTranslatorInteraction is set and nothing was created earlier.
    /// </summary>
    private MSOLDatasourceProvider DataSourcePreferences
    {
        get
        {
            if (DatasourceProvider == null && !IsTranslatorInteraction)
            {
                _engine.EnqueueTaskSynchronous(() =>
                    {
                        DatasourceProvider = new MSOLDatasourceProvider(ContractPreferences, ProfileId, ContractId, AppId);
                    }
                );
            }
            return DatasourceProvider;
        }
    }

    private MSOLGeneralProvider GeneralProvider { get; set; }

    /// <summary>
    /// Has no dependencies, so it is the first provider built in the chain.
    /// </summary>
    private MSOLGeneralProvider GeneralPreferences
    {
        get
        {
            if (GeneralProvider == null && !IsTranslatorInteraction)
            {
                _engine.EnqueueTaskSynchronous(() =>
                    {
                        GeneralProvider = new MSOLGeneralProvider();
                    }
                );
            }
            return GeneralProvider;
        }
    }

    private MSOLProfileProvider ProfileProvider { get; set; }

    /// <summary>
    /// Needs GeneralPreferences, so the first call also creates the general provider if it is
    /// missing.
    /// </summary>
    private MSOLProfileProvider ProfilePreferences
    {
        get
        {
            if (ProfileProvider == null && !IsTranslatorInteraction)
            {
                _engine.EnqueueTaskSynchronous(() =>
                    {
                        ProfileProvider = new MSOLProfileProvider(GeneralPreferences, ProfileId);
                    }
                );
            }
            return ProfileProvider; 
        }
    }

    private MSOLContractProvider ContractProvider { get; set; }

    /// <summary>
    /// Once created, a provider is kept for the object's lifetime, and later calls to any of these
    /// getters skip the engine queue.
    /// </summary>
    private MSOLContractProvider ContractPreferences
    {
        get
        {
            if (ContractProvider == null && !IsTranslatorInteraction)
            {
                _engine.EnqueueTaskSynchronous(() =>
                    {
                        ContractProvider = new MSOLContractProvider(ProfilePreferences, ProfileId, ContractId);
                    }
                );
            }
            return ContractProvider;
        }
    }

    /// <summary>
    /// Only logs; no provider is created here, the first property access does that.
    /// </summary>
    public OutlookSettings(SynchEngine engine, SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
        : base(engine, syncObject_, configBase, profile)
    {
        LogService.Logger.DebugFormat("Instantiate Outlook datasource provider for profile {0}, contract {1}", ProfileId, ContractId);
    }

    /// <summary>
    /// Reports success without writing anything; the only change method here, SetOutlookProfile,
    /// calls the contract provider directly.
    /// </summary>
    public override bool Save()
    {
        return true;
    }

    /// <summary>
    /// Returns null, not an empty list, when the datasource provider is unavailable; callers must
    /// check for null.
    /// </summary>
    public List<String> AvailableOutlookProfiles
    {
        get
        {
            List<String> availableOutlookProfiles = null;
            if (DataSourcePreferences != null)
            {
                // The local is assigned inside the lambda, so it only changes if AccessProperty
                // runs the action.
                AccessProperty(() => { availableOutlookProfiles = DataSourcePreferences.OutlookProfiles; });
            }
            return availableOutlookProfiles;
        }
    }

    public String DefaultOutlookProfile
    {
        get
        {
            String defaultOutlookProfile = null;
            if (DataSourcePreferences != null)
            {
                AccessProperty(() => { defaultOutlookProfile = DataSourcePreferences.GetDefaultOutlookProfile(); });
            }
            return defaultOutlookProfile;
        }
    }

    /// <summary>
    /// As with the two getters above, null means the provider could not be obtained, not that no
    /// profile is selected.
    /// </summary>
    public String SelectedOutlookProfile
    {
        get
        {
            String selectedOutlookProfile = null;
            if (DataSourcePreferences != null)
            {
                AccessProperty(() => { selectedOutlookProfile = DataSourcePreferences.SelectedOutlookProfile; });
            }
            return selectedOutlookProfile;
        }
    }

    /// <summary>
    /// A status of 0 from ChangeOutlookProfileName means success. Any other status is logged and
    /// gives false, as does a missing contract provider. The status value itself is not returned.
    /// </summary>
    public Boolean SetOutlookProfile(String outlookProfileName)
    {
        Boolean success = false;
        if (ContractPreferences != null)
        {
            AccessProperty(() =>
            {
                Int32 status = ContractPreferences.ChangeOutlookProfileName(outlookProfileName);
                if (status == 0)
                {
                    LogService.Logger.DebugFormat("Outlook profile has been changed to \"{0}\" for profile {1}, contract {2}", outlookProfileName, ProfileId, ContractId);
                    success = true;
                }
                else
                {
                    LogService.Logger.DebugFormat("Failed to change Outlook profile to \"{0}\" for profile {1}, contract {2}", outlookProfileName, ProfileId, ContractId);
                }
            });
        }
        return success;
    }
}

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Lotus Notes settings are split across a general provider (INI file, password, shared
    /// calendars) and a datasource provider (database file and server).
    /// </summary>
    public class LotusNotesSettings : TranslatorSettingsData
    {
        internal override String TranslatorName { get { return iAnywhere.SyncApi.Translators.LtNts4.TransConsts.TranslatorShortName; } }

        /// <summary>
        /// Same lazy pattern as the Outlook class, but the datasource provider needs only the ids,
        /// not the contract provider.
        /// </summary>
        private LtNts4DatasourceProvider DatasourceProvider { get; set; }

        private LtNts4DatasourceProvider DataSourcePreferences
        {
            get
            {
                if (DatasourceProvider == null && !IsTranslatorInteraction)
                {
                    _engine.EnqueueTaskSynchronous(() =>
                        {
                            DatasourceProvider = new LtNts4DatasourceProvider(ProfileId, ContractId, AppId);
                        }
                    );
                }
                return DatasourceProvider;
            }
        }

        private LtNts4GeneralProvider GeneralProvider { get; set; }

        private LtNts4GeneralProvider GeneralPreferences
        {
            get
            {
                if (GeneralProvider == null && !IsTranslatorInteraction)
                {
                    _engine.EnqueueTaskSynchronous(() =>
                        {
                            GeneralProvider = new LtNts4GeneralProvider();
                        }
                    );
                }
                return GeneralProvider;
            }
        }
        
        /// <summary>
        /// Set only by setter calls and read by Save to decide which provider to persist; nothing
        /// clears them, so after one change every later Save writes that provider again.
        /// </summary>
        private bool _dataSourcePreferencesModified = false;
        private bool _generalPreferencesModified = false;
        /// <summary>
        /// Cache for DatabaseServers; stays null until the server list has been read.
        /// </summary>
        private List<String> _databaseServers = null;

        internal LotusNotesSettings(SynchEngine engine, SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
            : base(engine, syncObject_, configBase, profile)
        {
            LogService.Logger.DebugFormat("Instantiate LotusNotes datasource provider for profile {0}, contract {1}", ProfileId, ContractId);
        }

        /// <summary>
        /// Installs a ready datasource provider so DataSourcePreferences returns it without using
        /// the engine queue; the general provider is left to its lazy getter.
        /// </summary>
        internal LotusNotesSettings(LtNts4DatasourceProvider ltNtsDataProvider)
            : base(null, null, 0, 0, 0, 0)
        {
            DatasourceProvider = ltNtsDataProvider;
        }

        /// <summary>
        /// Counterpart of the constructor above for the general provider; DatasourceProvider is
        /// left null.
        /// </summary>
        internal LotusNotesSettings(LtNts4GeneralProvider ltNtsDataProvider)
            : base(null, null, 0, 0, 0, 0)
        {
            GeneralProvider = ltNtsDataProvider;
        }

        /// <summary>
        /// Each provider Save call sits left of &amp;&amp;, so it runs even when an earlier save
        /// failed. For example, a general save of false and a datasource save of true leaves
        /// success false, but both are attempted. With neither flag set, nothing is written and
        /// true is returned.
        /// </summary>
        public override bool Save()
        {
            bool success = true;
            AccessProperty(() =>
                {
                    if (_generalPreferencesModified && GeneralPreferences != null)
                    {
                        success = GeneralPreferences.Save() && success;
                    }
                    if (_dataSourcePreferencesModified && DataSourcePreferences != null)
                    {
                        success = DataSourcePreferences.SaveDatabasePreferences() && success;
                    }
                });
            return success;
        }

        public String NotesIniFilename
        {
            get
            {
                String notesIniFile = "";
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            notesIniFile = GeneralPreferences.NotesINIFilename;
                        });
                }
                return notesIniFile;
            }
            set
            {
                String notesIniFile = value;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            GeneralPreferences.NotesINIFilename = notesIniFile;
                            // The flag is raised inside the same AccessProperty action as the
                            // write, only after the assignment returns normally.
                            _generalPreferencesModified = true;
                        });
                }
            }
        }

        /// <summary>
        /// Reports the provider's IsNotesPasswordAvailable; false also when the general provider is
        /// unavailable.
        /// </summary>
        public Boolean IsPasswordAvailable
        {
            get
            {
                Boolean savePassword = false;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            savePassword = GeneralPreferences.IsNotesPasswordAvailable;
                        });
                }
                return savePassword;
            }
        }

        /// <summary>
        /// Writes only change the provider's copy and raise the general flag; nothing is persisted
        /// until Save.
        /// </summary>
        public String Password
        {
            get
            {
                String password = "";
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            password = GeneralPreferences.Password;
                        });
                }
                return password;
            }
            set
            {
                String password = value;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            GeneralPreferences.Password = password;
                            _generalPreferencesModified = true;
                        });
                }
            }
        }

        /// <summary>
        /// Read-only and separate from Password; IsPasswordValid uses it when SavePassword is
        /// false.
        /// </summary>
        public String ActivePassword
        {
            get
            {
                String password = "";
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            password = GeneralPreferences.ActivePassword;
                        });
                }
                return password;
            }
        }

        public Boolean SavePassword
        {
            get
            {
                Boolean savePassword = false;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            savePassword = GeneralPreferences.SavePassword;
                        });
                }
                return savePassword;
            }
            set
            {
                Boolean savePassword = value;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            GeneralPreferences.SavePassword = savePassword;
                            _generalPreferencesModified = true;
                        });
                }
            }
        }

        /// <summary>
        /// Chooses the stored Password when SavePassword is true, otherwise ActivePassword, then
        /// validates it with an empty first argument; status 0 means valid. An empty or null
        /// password gives false without calling ValidateCredentials. The nested property reads each
        /// run their own AccessProperty inside this one.
        /// </summary>
        public Boolean IsPasswordValid
        {
            get
            {
                bool valid = false;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                    {
                        String password = SavePassword ? Password : ActivePassword;
                        if (!String.IsNullOrEmpty(password))
                        {
                            int status = GeneralPreferences.ValidateCredentials("", password, SavePassword);
                            valid = (status == 0);
                        }
                    });
                }
                return valid;
            }
        }

        /// <summary>
        /// Read and written like SavePassword; a change marks the general provider for Save.
        /// </summary>
        public Boolean SyncSharedCalendars
        {
            get
            {
                Boolean syncSharedCalendars = false;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            syncSharedCalendars = GeneralPreferences.SyncSharedCalendars;
                        });
                }
                return syncSharedCalendars;
            }
            set
            {
                Boolean syncSharedCalendars = value;
                if (GeneralPreferences != null)
                {
                    AccessProperty(() =>
                        {
                            GeneralPreferences.SyncSharedCalendars = syncSharedCalendars;
                            _generalPreferencesModified = true;
                        });
                }
            }
        }

        /// <summary>
        /// Display form of the database, distinct from DatabaseFile, which is the settable file
        /// name.
        /// </summary>
        public String DatabaseLocation
        {
            get
            {
                String databaseFile = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            databaseFile = DataSourcePreferences.DatabaseDisplayName;
                        });
                }
                return databaseFile;
            }
        }

        public String DatabaseFile
        {
            get
            {
                String databaseFile = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            databaseFile = DataSourcePreferences.DatabaseFilename;
                        });
                }
                return databaseFile;
            }
            set
            {
                String databaseFile = value;
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            // A failure is logged and swallowed and the modified flag stays unset,
                            // so Save will not persist a value the provider rejected; callers get
                            // no error.
                            try
                            {
                                DataSourcePreferences.DatabaseFilename = databaseFile;
                                _dataSourcePreferencesModified = true;
                            }
                            catch (Exception e)
                            {
                                LogService.Logger.Error("Failed to set database file", e);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Title of the database, as opposed to its file name or display name.
        /// </summary>
        public String DatabaseName
        {
            get
            {
                String databaseName = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            databaseName = DataSourcePreferences.DatabaseTitle;
                        });
                }
                return databaseName;
            }
        }

        /// <summary>
        /// The server of the current datasource; DatabaseServers holds the list of choices.
        /// </summary>
        public String DatabaseServer
        {
            get
            {
                String databaseFile = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            databaseFile = DataSourcePreferences.Server;
                        });
                }
                return databaseFile;
            }
        }

        /// <summary>
        /// Built once from GetServerList, dropping null and empty entries, e.g. {"A", "", null,
        /// "B"} becomes ["A", "B"]. If GetServerList returns null, the cache stays null and the
        /// next call asks again; otherwise the same list instance is returned from then on.
        /// </summary>
        public List<String> DatabaseServers
        {
            get
            {
                if (_databaseServers == null && DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            ArrayList serversList = DataSourcePreferences.GetServerList();
                            if (serversList != null)
                            {
                                _databaseServers = new List<String>();
                                foreach (Object server in serversList)
                                {
                                    // Elements are cast to String, so a non-string entry throws
                                    // InvalidCastException.
                                    String serverString = (String)server;
                                    if (!String.IsNullOrEmpty(serverString))
                                    {
                                        _databaseServers.Add(serverString);
                                    }
                                }
                            }
                        });
                }
                return _databaseServers;
            }
        }

        /// <summary>
        /// An empty or null server becomes "Local". The preferences are validated and saved at
        /// once, bypassing the modified flag and Save. The result turns true once both calls
        /// return, and their return values are not checked.
        /// </summary>
        public Boolean ChangeDatabase(String databaseServer, String databaseName)
        {
            Boolean result = false;
            if (DataSourcePreferences != null)
            {
                AccessProperty(() =>
                {
                    String server = (String.IsNullOrEmpty(databaseServer) ? "Local" : databaseServer);
                    DataSourcePreferences.ValidateDatabasePreferences(server, databaseName);
                    DataSourcePreferences.SaveDatabasePreferences();
                    result = true;
                });
            }
            return result;
        }

        /// <summary>
        /// This and DatabaseBrowseDialogFilter return an empty string rather than null when the
        /// provider is unavailable.
        /// </summary>
        public String LocalDataDirectory
        {
            get
            {
                String dataDirectory = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            dataDirectory = DataSourcePreferences.DataDirectory;
                        });
                }
                return dataDirectory;
            }
        }

        public String DatabaseBrowseDialogFilter
        {
            get
            {
                String browseDialogFilter = "";
                if (DataSourcePreferences != null)
                {
                    AccessProperty(() =>
                        {
                            browseDialogFilter = DataSourcePreferences.BrowseDialogFilter;
                        });
                }
                return browseDialogFilter;
            }
        }
    }
}
