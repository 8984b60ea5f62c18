using System;
using System.IO;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Tests.Services;
using iAnywhere.SyncApi.SyncActions;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Organizer
{
    /// <summary>
    /// The organizer's jobs that run without WPF and without the sync facade's engine thread (a WPF
    /// Dispatcher, whose DispatcherOperation.Wait Mono does not implement): reading the legacy Intellisync
    /// configuration for migration, reading the last sync's result summary, and the conflict actions the
    /// organizer hands to the sync engine.
    /// </summary>
    public class OrganizerTests
    {
        // Written under the very path the organizer reads (with its trailing "\"): Mono's registry keeps
        // "Key" and "Key\" apart, and a "Key\" opened before the write does not see the new value.
        private const string AppDataKey = @"Software\Research In Motion\GallaVia\";

        [Fact]
        public void LegacyIntellisyncSectionsAreReadForMigration()
        {
            string file = Path.Combine(TempFolderFileSystem.CreateFolder(), "SyncConfig.xml");
            File.WriteAllText(file,
                // An XML declaration before the root element, as XML files usually start.
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<SyncConfig>" +
                // Newer layout without a recognised organizer: the legacy Organizer element is read instead.
                "<SyncSection><DataType>Calendar</DataType><SectionData><Organizer /></SectionData>" +
                "<Organizer>Lotus Notes<NotesIniPath>C:\\Notes\\notes.ini</NotesIniPath></Organizer><Operation>Export</Operation><IsSelected>1</IsSelected></SyncSection>" +
                "<SyncSection><DataType>Birthdays</DataType></SyncSection>" +
                "</SyncConfig>");
            try
            {
                // Mono's registry emulation now and then misses a value just written: the file is named again.
                ConfigurationData data = null;
                for (int attempt = 0; attempt < 3 && (data == null || data.Sections == null); attempt++)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppDataKey))
                    {
                        key.SetValue("App Data Path", file);
                        key.Flush();
                    }
                    data = new ConfigurationData(0x2100000A, false);
                }

                IlsSectionData section = Assert.Single(data.Sections);
                Assert.Equal(IlsDataType.Calendar, section.DataType);
                Assert.Equal(IlsOrganizerType.LotusNotes, section.OrganizerType);
                Assert.Equal(@"C:\Notes\notes.ini", section.LotusNotesData.NotesIniPath);
                Assert.Equal(IlsOperationType.Export, section.OperationType);
                Assert.True(section.IsSelected);
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppDataKey))
                    key.DeleteValue("App Data Path");
            }
        }

        [Fact]
        public void SyncSummaryGivesCountsPerSideAndTheSkippedRecords()
        {
            string file = Path.Combine(TempFolderFileSystem.CreateFolder(), "SyncSummary.xml");
            File.WriteAllText(file,
                "<SyncSummary><PIMSync type=\"Contacts\">" +
                "<Datasource ordinal=\"first\" translatorid=\"302\" translatorname=\"Outlook\" />" +
                "<Datasource ordinal=\"second\" translatorid=\"121\" translatorname=\"GallaVia\" />" +
                "<SyncDetails><SummaryPostSyncOperations>" +
                "<Datasource ordinal=\"first\"><Added>1</Added><Updated>2</Updated><Deleted>3</Deleted><Skipped>0</Skipped></Datasource>" +
                "<Datasource ordinal=\"second\"><Added>4</Added><Updated>5</Updated><Deleted>6</Deleted><Skipped>1</Skipped></Datasource>" +
                "</SummaryPostSyncOperations><ConflictedRecords>2</ConflictedRecords>" +
                "<RecordUpdates><Datasource translatorid=\"121\"><DownloadSyncRecord><ErrorCode>21002</ErrorCode>" +
                "<Data><FieldValue fieldname=\"Company\" fieldid=\"309\" fieldvalue=\"  Example\t\nCorp \" /></Data>" +
                "</DownloadSyncRecord></Datasource></RecordUpdates>" +
                "</SyncDetails></PIMSync><PIMSync type=\"Journal\" /></SyncSummary>");

            SyncResultsSummary summary = SyncSummaryUtil.LoadSyncResults(new FilePath(file));

            SyncResultsCategory contacts = Assert.Single(summary.Categories);
            Assert.Equal(PiCategory.Contacts, contacts.Category);
            // The GallaVia datasource is the second one here, so the second counts are the device's.
            Assert.Equal(new[] { 4, 5, 6, 1 }, new[] { contacts.NumAddedDevice, contacts.NumUpdatedDevice, contacts.NumDeletedDevice, contacts.NumSkippedDevice });
            Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { contacts.NumAddedDesktop, contacts.NumUpdatedDesktop, contacts.NumDeletedDesktop, contacts.NumSkippedDesktop });
            Assert.Equal(21, contacts.NumTotal);
            Assert.Equal(2, contacts.NumConflictedRecords);
            SynchResultsDetailRecord skipped = Assert.Single(contacts.Details);
            Assert.Equal(Endpoint.GallaVia, skipped.Location);
            Assert.Equal("Example Corp", skipped.RecordFriendlyName);
            Assert.NotEmpty(skipped.RecordSkipReason);
        }

        [Fact]
        public void MissingSyncSummaryGivesNoResults()
        {
            Assert.Null(SyncSummaryUtil.LoadSyncResults(new FilePath(Path.Combine(TempFolderFileSystem.CreateFolder(), "SyncSummary.xml"))));
        }

        [Theory]
        [InlineData(SyncStatusRecord.RecordAction.OverWriteDefault, Conflict.eConflictResolutionOptions.OverWriteDevice)]
        [InlineData(SyncStatusRecord.RecordAction.RemoveFromOther, Conflict.eConflictResolutionOptions.RemoveFromPim)]
        public void ConflictActionsGoToTheEngineAndBack(SyncStatusRecord.RecordAction action, Conflict.eConflictResolutionOptions engineAction)
        {
            // The contract's default application is the device, the other one the desktop PIM.
            Assert.Equal(engineAction, SyncStatusRecord.RecordActionToConflictResolutionOption(action));
            Assert.Equal(action, SyncStatusRecord.ConflictResolutionOptionToRecordAction(engineAction));
        }
    }
}
