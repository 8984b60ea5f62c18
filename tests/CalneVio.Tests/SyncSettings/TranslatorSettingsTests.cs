/*
 * Drives the Sync API's per-translator settings providers and preference groups against the engine
 * that SyncApiTests installs, through its OnEngine. Each test creates a profile named Work between
 * the desktop and one translator. It then builds a provider or group from the profile id, contract
 * id and other sync app id and changes its settings. Values are read back through a new provider,
 * which shows they were stored in the engine rather than kept in the object. Most validation and
 * save calls give 0 when accepted and a nonzero code when refused. The shared xUnit collection
 * keeps these tests from running alongside SyncApiTests on the one engine.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.Google;
using iAnywhere.SyncApi.Translators.GrpWse;
using iAnywhere.SyncApi.Translators.LtNts4;
using iAnywhere.SyncApi.Translators.MSOL;
using iAnywhere.SyncApi.Translators.WinVista;
using Microsoft.Win32;
using Xunit;

namespace CalneVio.Tests.SyncSettings
{
    /// <summary>
    /// The translator settings layers on the PC sync engine stand-in, whose host translators hold
    /// the Outlook, Lotus Notes, GroupWise, Google and Windows Calendar data. (The WinForms dialogs
    /// of iAnywhere.SyncApi.Translators.MSOL.Interactions and iAnywhere.SyncApi.Translators.LtNts4.Interactions need an X display, such as xvfb-run's, which the test host does not have.)
    /// </summary>
    [Collection("PC sync engine")]
    public class TranslatorSettingsTests
    {
        /// <summary>Installs the engine as SyncApiTests does and runs the job on an STA thread with the engine started.</summary>
        private static void OnEngine(Action job)
        {
            // Every job gets a new install and engine, so no profile or setting carries over
            // between tests.
            CalneVio.Tests.SyncApi.SyncApiTests.OnEngine(job);
        }

        /// <summary>Creates a profile between the desktop PIM and the translator; returns the contract of the type.</summary>
        private static Contract Profile(string translator, SyncAppType type)
        {
            // The new profile becomes the one SyncAPI.ActiveProfile returns, and all later calls
            // in the job use it.
            Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", translator));
            return SyncAPI.ActiveProfile.GetContract(type);
        }

        /// <summary>
        /// Read from the active profile on each access, so it follows the profile Profile just
        /// created.
        /// </summary>
        private static int ProfileId { get { return SyncAPI.ActiveProfile.Id; } }

        [Fact]
        public void WindowsCalendarFileIsSavedAndReadBackAndAMissingFileIsRefused()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("WinVista", SyncAppType.Calendar);
                WinVistaDatasourcePreferenceGroup group = new WinVistaDatasourcePreferenceGroup();
                // The group is given the profile, contract and other sync app ids before
                // GetDataProvider. For this group the provider is a WinVistaDatasourceProvider.
                group.Initialize(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                WinVistaDatasourceProvider provider = (WinVistaDatasourceProvider)group.GetDataProvider();
                string file = Path.GetTempFileName();

                provider.CalendarFileName = file;
                // Setting CalendarFileName stores it at once: a second provider built from the
                // same ids reads it back before Save is called.
                Assert.Equal(file, new WinVistaDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId).CalendarFileName);
                Assert.Equal(0, provider.Save());
                File.Delete(file);
                // Save checks the file: it returns 0 while the file exists and nonzero after the
                // file is deleted.
                Assert.NotEqual(0, provider.Save());
            });
        }

        [Fact]
        public void DecoratedGroupIsInitializedWithItsContractAndReadsItsSettings()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("WinVista", SyncAppType.Calendar);
                string file = Path.GetTempFileName();
                new WinVistaDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId).CalendarFileName = file;

                // The decorator, built with null as its second argument, wraps the group.
                // Initialize and GetDataProvider reach the wrapped group, as the file name written
                // beforehand shows.
                PreferenceGroupComponent group = new InteractionDecorator(new WinVistaDatasourcePreferenceGroup(), null);
                group.Initialize(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                Assert.Equal(file, ((WinVistaDatasourceProvider)group.GetDataProvider()).CalendarFileName);
                File.Delete(file);
            });
        }

        [Fact]
        public void OutlookFoldersAreReadFromTheEngineAndAValidatedSelectionIsSaved()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("MSOL", SyncAppType.Calendar);
                MSOLDatasourceProvider provider = new MSOLDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                // For a calendar contract, a new provider starts with the folder named Calendar
                // selected.
                Assert.Equal("Calendar", provider.SelectedFolder.DisplayName);
                OLFolder mailbox = provider.RootFolders.Single();
                Assert.True(mailbox.IsRootFolder);
                // GetAvailableDataSources takes a folder's ToString as the parent and lists its
                // children: the mailbox's include Contacts, and the calendar has exactly one
                // child.
                OLFolder contacts = provider.GetAvailableDataSources("", mailbox.ToString()).Single(f => f.DisplayName == "Contacts");
                OLFolder team = provider.GetAvailableDataSources("", provider.SelectedFolder.ToString()).Single();
                Assert.Equal(@"\Mailbox\Calendar\Team Calendar", team.FullFolderPath);
                Assert.Equal(OLFolder.AccessPerms.READONLY, team.GetAccessPermissions());

                // Selecting the Contacts folder for a calendar contract fails validation, and
                // saving afterwards returns a fixed nonzero code.
                Assert.NotEqual(0, provider.ValidateSelectedFolders(contacts, false, null));
                Assert.Equal(26065, provider.SaveSelectedFolders());
                // Validating the calendar with subfolders included and the team calendar as an
                // additional folder succeeds and saves. The reread shows both choices stored.
                Assert.Equal(0, provider.ValidateSelectedFolders(provider.SelectedFolder, true, new[] { team }));
                Assert.Equal(0, provider.SaveSelectedFolders());

                MSOLDatasourceProvider reread = new MSOLDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                Assert.True(reread.SelectedFolder.IncludeSubFolders);
                Assert.True(reread.AdditionalFolders.Single().Compare(team));
            });
        }

        [Fact]
        public void NotesDatabaseChoiceIsValidatedAndSaved()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("LtNts4", SyncAppType.Calendar);
                new LtNts4GeneralProvider() { SavePassword = true, Password = "notes" }.Save();
                LtNts4DatasourceProvider provider = new LtNts4DatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                // The server list holds Local and one named server. GetDatabaseList maps a
                // database path to its title.
                Assert.Equal(new object[] { "Local", "Mail01/Acme" }, provider.GetServerList().ToArray());
                Assert.Equal("User Mail", provider.GetDatabaseList("Local")[@"mail\user.nsf"]);

                // A file that does not exist is refused, while a name containing "&" is accepted.
                // An empty server is also accepted: the reread gives Local as the server and the
                // title from the database list.
                Assert.NotEqual(0, provider.ValidateDatabasePreferences("Local", "missing.nsf"));
                Assert.Equal(0, provider.ValidateDatabasePreferences("Local", "R&D.nsf"));
                Assert.Equal(0, provider.ValidateDatabasePreferences("", @"mail\user.nsf"));
                Assert.True(provider.SaveDatabasePreferences());

                LtNts4DatasourceProvider reread = new LtNts4DatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                Assert.Equal("Local", reread.Server);
                Assert.Equal("User Mail", reread.DatabaseTitle);
            });
        }

        [Fact]
        public void NotesPasswordIsCheckedAndAWrongOneLeavesTheSavedOne()
        {
            OnEngine(() =>
            {
                Profile("LtNts4", SyncAppType.Calendar);
                LtNts4GeneralProvider notes = new LtNts4GeneralProvider();
                // With the third argument true, the right password is accepted and kept. A wrong
                // one afterwards returns a fixed error code, and a fresh provider still reads the
                // saved password with SavePassword still set.
                Assert.Equal(0, notes.ValidateCredentials("", "notes", true));
                Assert.Equal(20042, notes.ValidateCredentials("", "wrong", false));
                Assert.Equal("notes", new LtNts4GeneralProvider().Password);
                Assert.True(notes.SavePassword);

                // With the third argument false, the right password sets ActivePassword, and a
                // later wrong one leaves it unchanged.
                Assert.Equal(0, notes.ValidateCredentials("", "notes", false));
                Assert.Equal(20042, notes.ValidateCredentials("", "wrong", false));
                Assert.Equal("notes", new LtNts4GeneralProvider().ActivePassword);
            });
        }

        [Fact]
        public void GoogleCredentialsAreValidatedAndSavedWithTheCalendar()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("Google", SyncAppType.Calendar);
                GooglePasswordPreferenceGroup group = new GooglePasswordPreferenceGroup();
                group.Initialize(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                GoogleDatasourceProvider google = (GoogleDatasourceProvider)group.GetDataProvider();
                // A wrong password gives a nonzero code and the right one gives 0, both for the
                // same user name.
                Assert.NotEqual(0, google.ValidateCredentials("user@example.com", "wrong", true));
                Assert.Equal(0, google.ValidateCredentials("user@example.com", "g00gle", true));

                google.SavePassword = true;
                google.Username = "user@example.com";
                google.Password = "g00gle";
                // URL must be one of the Datasources values: the Calendar entry saves with 0,
                // while any other URL is refused. The password from the accepted save survives, as
                // a fresh provider shows.
                google.URL = google.Datasources["Calendar"];
                Assert.Equal(0, google.Save());
                google.URL = "https://example.com/other";
                Assert.NotEqual(0, google.Save());
                Assert.Equal("g00gle", new GoogleDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId).Password);
            });
        }

        [Fact]
        public void GroupWiseCredentialsAreValidatedAndSaved()
        {
            OnEngine(() =>
            {
                Profile("GrpWse", SyncAppType.Contacts);
                GrpWsePasswordPreferenceGroup group = new GrpWsePasswordPreferenceGroup();
                // Called without ids, so this group and its provider work at profile level rather
                // than on one contract.
                group.Initialize();
                GrpWseProfileProvider groupWise = (GrpWseProfileProvider)group.GetDataProvider();
                Contract first = SyncAPI.ActiveProfile.GetContract(0);
                // A user id is written straight into the first contract. After validation only
                // that contract has it, unchanged, and all others read empty, so validating writes
                // no user id into any contract.
                SyncObject.Instance.GetPreferencesManager().SetContractText(null, ProfileId, first.ContractId, "UserId", "jsmith", false);
                Assert.NotEqual(0, groupWise.ValidateCredentials("jdoe", "wrong", true));
                Assert.Equal(0, groupWise.ValidateCredentials("jdoe", "gw", true));
                for (int i = 0; i < SyncAPI.ActiveProfile.ContractCount; i++)
                {
                    Contract contract = SyncAPI.ActiveProfile.GetContract(i);
                    Assert.Equal(i == 0 ? "jsmith" : "", SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(ProfileId, contract.ContractId, contract.OtherSyncAppId).GetUserId());
                }

                groupWise.SavePassword = true;
                groupWise.Username = "jdoe";
                groupWise.Password = "gw";
                // Saving the group stores the provider's user name and password. A new profile
                // provider built on a new general provider reads both back.
                group.SavePreferenceGroup();
                GrpWseProfileProvider reread = new GrpWseProfileProvider(new GrpWseGeneralProvider());
                Assert.Equal("jdoe", reread.Username);
                Assert.Equal("gw", reread.Password);
            });
        }

        [Fact]
        public void GroupWiseAddressBookIsChosenFromTheAvailableOnes()
        {
            OnEngine(() =>
            {
                Contract contract = Profile("GrpWse", SyncAppType.Contacts);
                GrpWseDatasourceProvider books = new GrpWseDatasourceProvider(ProfileId, contract.ContractId, contract.OtherSyncAppId);
                // A new contract starts on "<Default>". An unknown name is refused, and the second
                // entry of the available list is the book named Frequent Contacts.
                Assert.Equal("<Default>", books.GetActiveDataSource());
                Assert.False(books.SetActiveDataSource("No such book"));
                Assert.True(books.SetActiveDataSource(books.GetAvailableDataSources()[1]));
                Assert.Equal("Frequent Contacts", books.GetActiveDataSource());
            });
        }
    }
}
