/*
 * Runs Sync API calls against the PCSyncEngine engine, installed by OnEngine into a new temporary
 * folder. Each job runs on its own STA thread between InitializeEngine and UnInitializeEngine.
 * Install copies the engine's data files into the folder layout the API reads and writes the
 * registry values that point the API at them. The shared xUnit collection keeps these tests from
 * running in parallel with the others on the one SyncObject.Instance. Desktop, Handheld and Sync
 * are internal, so the rest of the test assembly can use them.
 */
using System;
using System.IO;
using System.Threading;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.SyncActions;
using Microsoft.Win32;
using Xunit;

namespace CalneVio.Tests.SyncApi
{
    /// <summary>
    /// The Sync API's jobs on the PC sync engine stand-in (stubs/PCSyncEngine), each on its own STA
    /// thread as the API requires. Mono's Dispatcher cannot run Invoke(Delegate, object[]), so the
    /// engine's events do not reach SyncAPI.SyncEvents here; a sync's result is read from the engine.
    /// </summary>
    [Collection("PC sync engine")]
    public class SyncApiTests
    {
        /// <summary>
        /// The OEM name that Install writes into the Identity Map, and under which the engine path
        /// and user data path are stored.
        /// </summary>
        private const string Oem = "CalneVio";
        private const int Contacts = (int)SyncAppType.Contacts;

        /// <summary>
        /// Lays out the installed engine and its registry entries. The Sync API joins paths with "\",
        /// a plain character on Linux, while XmlDocument.Load reads it as "/": the files are laid at both.
        /// </summary>
        private static void Install(string root)
        {
            // engine ends in "/", so engine + "\\Data" and engine + "Data" are two folders. The
            // first has a backslash as part of its name, matching the literal path the API builds;
            // the second is where XmlDocument.Load lands.
            string engine = root + "/engine/", user = root + "/user";
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCSyncEngine", "Data");
            foreach (string folder in new[] { engine + "\\Data", engine + "Translators\\", engine + "Data", user + "/Data" })
                Directory.CreateDirectory(folder);
            // Every data file goes into the backslash-named folder. Only SyncConfig.xml is also
            // copied into the separator-joined engine Data folder and into the user Data folder.
            foreach (string file in Directory.GetFiles(data))
                File.Copy(file, engine + "\\Data/" + Path.GetFileName(file));
            File.Copy(Path.Combine(data, "SyncConfig.xml"), engine + "Data/SyncConfig.xml");
            File.Copy(Path.Combine(data, "SyncConfig.xml"), user + "/Data/SyncConfig.xml");
            // The default value of Identity Map names the OEM. Under that OEM, LocalMachine holds
            // the engine Path and CurrentUser the UserDataPath, both rewritten with the new root
            // on each call.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Extended Systems\XTNDConnect PC.OEM\Identity Map").SetValue("", Oem);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Extended Systems\XCPCSync.OEM\" + Oem).SetValue("Path", engine);
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Extended Systems\XCPCSync.OEM\" + Oem).SetValue("UserDataPath", user);
        }

        /// <summary>Installs the engine, starts it on an STA thread, runs the job and stops it (also used by the translator settings tests).</summary>
        internal static void OnEngine(Action job)
        {
            Exception failure = null;
            // A GUID makes each call's folder unique, so File.Copy never meets a file left by an
            // earlier run.
            string root = Path.Combine(Path.GetTempPath(), "calnevio-syncapi-" + Guid.NewGuid().ToString("N"));
            // Everything, failed assertions included, is caught on the STA thread and kept in
            // failure. An exception left unhandled on another thread would not be reported as this
            // test's failure.
            Thread sta = new Thread(() =>
            {
                try
                {
                    Install(root);
                    // InitializeEngine returns 0 on success. Otherwise the assertion message is
                    // the API's error description.
                    Assert.True(0 == SyncObject.Instance.InitializeEngine("en-us", null), SyncAPI.Error.Description);
                    // The engine is stopped even when the job throws. A job that stops the engine
                    // itself gets a second UnInitializeEngine here.
                    try { job(); }
                    finally { SyncObject.Instance.UnInitializeEngine(); }
                }
                catch (Exception e) { failure = e; }
            });
            sta.SetApartmentState(ApartmentState.STA);
            sta.Start();
            sta.Join();
            // The folder is deleted after Join and before any rethrow, so it goes whether the job
            // passed or failed. The original exception is kept as the inner exception.
            Directory.Delete(root, true);
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Both are looked up anew on each access: Desktop as the translator list's default,
        /// Handheld by name.
        /// </summary>
        internal static Translator Desktop { get { return SyncObject.Instance.GetTranslatorList().GetDefaultTranslator(); } }
        internal static Translator Handheld { get { return SyncObject.Instance.GetNamedTranslator("Handheld"); } }

        internal static void Sync()
        {
            Assert.Equal(0, SyncAPI.Manager.StartSync());
            // StartSync returns at once, so the engine is polled for up to ten seconds for the
            // sync's end.
            Assert.True(PCSyncEngine.Engine.Current.WaitForSyncEnd(10000));
            // The end-sync event is raised by hand with code 0 and an empty message, so code that
            // listens on SyncEvents sees the sync end.
            SyncAPI.SyncEvents.RaiseEndSyncEvent(0, "");
        }

        [Fact]
        public void EngineLookup_TakesTheStandInWhereTheProgIdIsNotRegistered()
        {
            OnEngine(() => Assert.IsType<XTNDConnect.PCSync3.CalneVio>(PCSyncEngine.Engine.Current));
        }

        [Fact]
        public void EngineStartsWithAnUnnamedProfileAndStops()
        {
            OnEngine(() =>
            {
                // A fresh engine has exactly one profile, named with the empty string, and its
                // default translator is named DesktopPIM.
                Assert.Equal(new[] { "" }, SyncObject.Instance.GetProfileNames());
                Assert.Equal("DesktopPIM", Desktop.GetName());
                // Once the job has stopped the engine itself, StartSync is refused with the
                // login-failed error instead of starting.
                Assert.Equal(0, SyncObject.Instance.UnInitializeEngine());
                Assert.Equal(ErrorID.ERR_SyncStartEngineLoginFailed, SyncAPI.Manager.StartSync());
            });
        }

        [Fact]
        public void ProfileContractSettingsAreSavedInTheEngineAndReadBack()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                // A profile between the desktop and the Handheld translator comes with three
                // contracts.
                Assert.Equal(3, SyncAPI.ActiveProfile.ContractCount);
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                contract.TwoWayConflictResolution = TwoWayConflictResolutionMethod.OverwriteOther;
                contract.OneWaySyncDirection = OneWaySyncDirection.OtherToDefault;
                contract.SyncActionWhenOtherSyncAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord;
                Assert.True(contract.Save());

                // Creating another profile and switching back to Work makes the contract be read
                // again from the engine, not from the object changed above.
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Home", "Handheld"));
                Assert.Equal(0, SyncObject.Instance.SetActiveProfile("Work"));
                Contract reloaded = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                Assert.Equal(TwoWayConflictResolutionMethod.OverwriteOther, reloaded.TwoWayConflictResolution);
                Assert.Equal(OneWaySyncDirection.OtherToDefault, reloaded.OneWaySyncDirection);
                Assert.Equal(SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord, reloaded.SyncActionWhenOtherSyncAppRecordDeleted);
                // Only the other side's delete action was set. The default side's is read back as
                // Prompt.
                Assert.Equal(SyncActionWhenSyncAppRecordDeleted.Prompt, reloaded.SyncActionWhenDefaultSyncAppRecordDeleted);
            });
        }

        [Fact]
        public void CopyBothSavedOverAnOverwriteIsReadBackAsCopyBoth()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                contract.TwoWayConflictResolution = TwoWayConflictResolutionMethod.OverwriteOther;
                Assert.True(contract.Save());
                // A second Save over the saved OverwriteOther must replace it: the reread gives
                // CopyBoth.
                contract.TwoWayConflictResolution = TwoWayConflictResolutionMethod.CopyBoth;
                Assert.True(contract.Save());

                Assert.Equal(0, SyncObject.Instance.CreateProfile("Home", "Handheld"));
                Assert.Equal(0, SyncObject.Instance.SetActiveProfile("Work"));
                Contract reloaded = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                Assert.Equal(TwoWayConflictResolutionMethod.CopyBoth, reloaded.TwoWayConflictResolution);
            });
        }

        [Fact]
        public void SyncCopiesRecordsBothWaysAndASecondStartIsRefused()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Desktop.AddApplicationRecord(Contacts, "Alice");
                Handheld.AddApplicationRecord(Contacts, "Bob");

                Assert.Equal(0, SyncAPI.Manager.StartSync());
                // A second StartSync while the first sync still runs is refused with the
                // already-in-progress error. The first sync is still awaited.
                Assert.Equal(ErrorID.ERR_SyncStartFailedAlreadyInProgress, SyncAPI.Manager.StartSync());
                Assert.True(PCSyncEngine.Engine.Current.WaitForSyncEnd(10000));

                // Each side starts with one record of its own and gains the other's, giving 1 + 1
                // = 2 on both sides.
                Assert.Equal(2, Desktop.GetApplicationRecordIdCount(Contacts));
                Assert.Equal(2, Handheld.GetApplicationRecordIdCount(Contacts));
            });
        }

        [Fact]
        public void PreferencesAreSetReadAndValidated()
        {
            OnEngine(() =>
            {
                PreferencesManager preferences = SyncObject.Instance.GetPreferencesManager();
                Assert.True(preferences.SetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/NumberOfDaysToSave", 30));
                // Setting 400 is refused and leaves the stored value alone, so the read below
                // still gives 30.
                Assert.False(preferences.SetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/NumberOfDaysToSave", 400));
                int days = 0;
                Assert.True(preferences.GetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/NumberOfDaysToSave", ref days));
                Assert.Equal(30, days);

                // Text set with SetEncryptedText in profile scope comes back unchanged through
                // GetEncryptedText.
                Assert.True(preferences.SetEncryptedText(PreferenceScope.PrefScope_Profiles, "/Settings/Password", "s3cret"));
                string password = "";
                Assert.True(preferences.GetEncryptedText(PreferenceScope.PrefScope_Profiles, "/Settings/Password", ref password));
                Assert.Equal("s3cret", password);
            });
        }
    }
}
