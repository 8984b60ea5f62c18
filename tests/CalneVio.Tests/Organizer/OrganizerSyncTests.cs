using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Tests.Services;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.SyncActions;
using Torrora.Common.Filesystem;
using Xunit;
using static CalneVio.Tests.SyncApi.SyncApiTests;

namespace CalneVio.Tests.Organizer
{
    /// <summary>
    /// The organizer's sync on the PC sync engine stand-in: the direction of its contracts, the conflict
    /// choice going back to the engine, the summary it reads after a sync, and its options list.
    /// (The facade's conflict dialog path is not run here; the choice goes back through the conflict list.
    /// Under Mono 009's EngineEventListener raises every engine event through Dispatcher.Invoke(Delegate,
    /// object[]), which throws NotImplementedException (already in SyncPreview.Initialize's status line);
    /// 033's engine thread waits with DispatcherOperation.Wait, also not implemented; and 032's conflict
    /// handlers marshal through Application.Current.Dispatcher, which needs PresentationFramework.)
    /// </summary>
    [Collection("PC sync engine")]
    public class OrganizerSyncTests
    {
        private const int Contacts = (int)SyncAppType.Contacts;

        [Theory]
        [InlineData(OneWaySyncDirection.DefaultToOther)]
        [InlineData(OneWaySyncDirection.OtherToDefault)]
        public void OneWaySyncCopiesOnlyThatWay(OneWaySyncDirection direction)
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                contract.SyncType = SyncType.OneWaySync;
                contract.OneWaySyncDirection = direction;
                Assert.True(contract.Save());
                Desktop.AddApplicationRecord(Contacts, "Alice");
                Handheld.AddApplicationRecord(Contacts, "Bob");

                Sync();

                bool toOther = direction == OneWaySyncDirection.DefaultToOther;
                Assert.Equal(toOther ? 1 : 2, Desktop.GetApplicationRecordIdCount(Contacts));
                Assert.Equal(toOther ? 2 : 1, Handheld.GetApplicationRecordIdCount(Contacts));
            });
        }

        [Fact]
        public void ConflictChoiceDecidesTheRecordOnTheNextSync()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                string id = Desktop.AddApplicationRecord(Contacts, "Alice");
                Sync();
                string other = Handheld.GetApplicationRecordIdAt(Contacts, 0);
                Desktop.UpdateApplicationRecord(Contacts, id, "Alice at home");
                Handheld.UpdateApplicationRecord(Contacts, other, "Alice at work");
                Sync();

                // The organizer's choice, as 033 hands it to the engine: the other side's record overwrites the default one.
                Conflict conflict = SyncObject.Instance.ConflictList.GetFirstConflict();
                Assert.True(conflict.SetResolutionActionForApp1(SyncStatusRecord.RecordActionToConflictResolutionOption(SyncStatusRecord.RecordAction.OverWriteDefault)));
                Sync();

                Assert.Equal("Alice at work", Desktop.GetApplicationRecord(Contacts, id));
                Assert.Null(SyncObject.Instance.ConflictList.GetFirstConflict());
            });
        }

        [Fact]
        public void SummaryReadAfterASyncCountsWhatWasCopied()
        {
            string logs = TempFolderFileSystem.CreateFolder();
            OnEngine(() =>
            {
                Assert.True(SyncObject.Instance.GetPreferencesManager().SetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogPath", logs));
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Desktop.AddApplicationRecord(Contacts, "Alice");
                Desktop.AddApplicationRecord(Contacts, "Carol");
                Handheld.AddApplicationRecord(Contacts, "Bob");

                Sync();
            });

            SyncResultsSummary summary = SyncSummaryUtil.LoadSyncResults(new FilePath(Path.Combine(logs, "SyncSummary.xml")));
            SyncResultsCategory contacts = summary.Categories.Single(c => c.Category == PiCategory.Contacts);
            // The first datasource (the desktop stand-in) received Bob, the second (the handheld) Alice and Carol.
            Assert.Equal(new[] { 1, 2 }, new[] { contacts.NumAddedDevice, contacts.NumAddedDesktop });
            Assert.Equal(0, contacts.NumConflictedRecords);
        }

        [Fact]
        public void OptionsListHoldsEachChoiceOnce()
        {
            // The facade's constructor lays out its data folders through Win32 calls: the engine object is
            // taken without it (its options keep their defaults).
            SynchEngine engine = (SynchEngine)FormatterServices.GetUninitializedObject(typeof(SynchEngine));
            SyncOptionsViewModel options = new SyncOptionsViewModel(engine);
            Assert.Equal(new[] { ConflictHandlingOption.NotifyAlways, ConflictHandlingOption.NoSync, ConflictHandlingOption.Duplicate,
                ConflictHandlingOption.DeviceWins, ConflictHandlingOption.PimWins }, options.ConflictHandlingOptions.ToArray());
            Assert.Equal(new[] { ConfirmationOption.Any, ConfirmationOption.None, ConfirmationOption.DeletionOnly }, options.ConfirmationOptions.ToArray());
        }
    }
}
