using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Tests.Services;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.General;
using iAnywhere.SyncApi.SyncActions;
using NorriRix;
using Torrora.Common.Filesystem;
using Xunit;
using Contract = iAnywhere.SyncApi.Contracts.Contract;
using Field = iAnywhere.SyncApi.Field;
using FieldMapping = iAnywhere.SyncApi.FieldMapping;
using Filter = iAnywhere.SyncApi.Contracts.Filter;
using static CalneVio.Tests.SyncApi.SyncApiTests;

namespace CalneVio.Tests.Organizer
{
    /// <summary>
    /// The organizer's sync on the PC sync engine stand-in: the desktop applications it offers, the filters
    /// and field mapping of its set-up, the direction of its contracts, the conflict choice going back to
    /// the engine, the answers to the engine's full-sync and confirmation dialogs, the summary it reads
    /// after a sync, and its options list.
    /// (The facade's dialog handlers are not run here: a conflict choice goes back through the conflict
    /// list, and a full-sync or confirmation answer is handed to the engine as iAnywhere.SyncApi's listener hands it back
    /// (DialogAnswer).
    /// Under Mono iAnywhere.SyncApi's EngineEventListener raises every engine event through Dispatcher.Invoke(Delegate,
    /// object[]), which throws NotImplementedException (already in SyncPreview.Initialize's status line);
    /// CalneVio.DataSync.PiSynchFacade's engine thread waits with DispatcherOperation.Wait, also not implemented; and CalneVio.DataSync.Organizer's conflict
    /// handlers marshal through Application.Current.Dispatcher, which needs PresentationFramework.)
    /// </summary>
    [Collection("PC sync engine")]
    public class OrganizerSyncTests
    {
        private const int Contacts = (int)SyncAppType.Contacts, Calendar = (int)SyncAppType.Calendar, Tasks = (int)SyncAppType.Tasks;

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

                // The organizer's choice, as CalneVio.DataSync.PiSynchFacade hands it to the engine: the other side's record overwrites the default one.
                Conflict conflict = SyncObject.Instance.ConflictList.GetFirstConflict();
                Assert.Equal(id, conflict.GetApplication1RecordId());
                Assert.Equal(other, conflict.GetApplication2RecordId());
                Conflict.eConflictResolutionOptions choice = SyncStatusRecord.RecordActionToConflictResolutionOption(SyncStatusRecord.RecordAction.OverWriteDefault);
                Assert.True(conflict.SetResolutionActionForApp1(choice));
                Assert.Equal(choice, SyncObject.Instance.ConflictList.GetFirstConflict().GetResolutionActionForApp1());
                Sync();

                Assert.Equal("Alice at work", Desktop.GetApplicationRecord(Contacts, id));
                Assert.Null(SyncObject.Instance.ConflictList.GetFirstConflict());
            });
        }

        [Fact]
        public void ValidatedTranslatorListHoldsOutlookWithItsCalendar()
        {
            OnEngine(() =>
            {
                // The list CalneVio.DataSync.PiSynchFacade's EndpointManager offers the desktop applications from.
                List<Translator> translators = (List<Translator>)SyncObject.Instance.GetTranslatorList().GetValidatedTranslatorList(eTransListContains.eDevices);
                Translator outlook = translators.Single(t => t.GetTranType() == (int)Endpoint.Outlook);
                Assert.True(outlook.IsAppSupported(SyncAppType.Calendar));
            });
        }

        [Fact]
        public void SavedFilterKeepsAnExcludedRecordOutOfTheNextSync()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                // As CalneVio.DataSync.PiSynchFacade's SyncFilterManager saves a filter on the other application's records: names without "Bob".
                FilterField name = ((List<FilterField>)SyncObject.Instance.GetFilterableFieldsForContract(contract, false)).Single(f => f.ToString() == "Name");
                FilterList filters = SyncObject.Instance.GetFilterList(contract);
                Assert.True(filters.InsertFilter(0, new Filter(contract.ContractId) { FieldId = name.GetId(), Type = Filter.eFilterType.Text,
                    ComparisonOperator = Filter.eComparisonOperator.eNC, Text = "Bob", AndOrOperator = Filter.eAndOrOperators.AND }));
                contract.ApplyFiltersToDefaultSyncApp = false;
                Assert.True(filters.RemapFilters(false));
                Assert.True(filters.Save());
                Filter saved = SyncObject.Instance.GetFilterList(contract).GetFilterAtIndex(0);
                Assert.Equal(new[] { name.GetId(), "Bob" }, new[] { saved.FieldId, saved.Text });
                Handheld.AddApplicationRecord(Contacts, "Alice");
                Handheld.AddApplicationRecord(Contacts, "Bob");

                Sync();

                Assert.Equal("Alice", Desktop.GetApplicationRecord(Contacts, Assert.Single((List<string>)Desktop.GetApplicationRecordIDs(Contacts))));
            });
        }

        [Fact]
        public void FieldUnlinkedInTheSavedMappingIsNotCarried()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                // As CalneVio.DataSync.PiSynchFacade's SynchFieldMapping drops a device field's link and commits the mapping.
                FieldMapping mapping = SyncObject.Instance.GetFieldMapping(SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts), 5, false);
                Field phone = ((List<Field>)mapping.DefaultFieldsList.GetFieldList()).Single(f => f.Name == "Phone");
                Field linked = ((List<Field>)mapping.OtherFieldsList.GetFieldList()).Single(f => mapping.FieldsAreLinked(phone.Id, f.Id));
                Assert.True(mapping.RemoveLink(phone.Id, linked.Id));
                Assert.True(mapping.SaveMapping());
                Desktop.AddApplicationRecord(Contacts, "Alice|555-0100");

                Sync();

                Assert.Equal("Alice", Handheld.GetApplicationRecord(Contacts, Handheld.GetApplicationRecordIdAt(Contacts, 0)));
            });
        }

        [Fact]
        public void FutureEventFilterKeepsAPastEventOutOfTheNextSync()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                // As CreateFutureEventFilter makes it: start after the date set, which moves with the day (set three days ago here).
                FilterField start = SaveOptionFilter(SyncAppType.Calendar, 8, "TORRORA Date Time Filter", Filter.eComparisonOperator.IS_AFTER, "Creator", "SyncOnlyFutureEvents",
                    "Internal", "1", "DateTimeFrom", DateTime.Today.AddDays(-3).ToString(new CultureInfo("en-US", false)), "FromCurrent", "1");
                Assert.Equal(FilterField.eFieldType.DateTimeField, start.GetFieldType());
                // The user's filters under "match any" (CalneVio.DataSync.PiSynchFacade gives them OR, its own filter AND): one of them (on Subject, 20) must let an event through too.
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Calendar);
                FilterList filters = SyncObject.Instance.GetFilterList(contract);
                foreach (string subject in new[] { "Dentist", "Ferry" })
                    filters.AddFilter(new Filter(contract.ContractId) { FieldId = "20", Type = Filter.eFilterType.Text, ComparisonOperator = Filter.eComparisonOperator.eCT, Text = subject, AndOrOperator = Filter.eAndOrOperators.OR });
                Assert.True(filters.Save());
                string later = "|||" + DateTime.Today.AddDays(2).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                Handheld.AddApplicationRecord(Calendar, "Dentist|||" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                Handheld.AddApplicationRecord(Calendar, "Ferry" + later);
                Handheld.AddApplicationRecord(Calendar, "Bike service" + later);

                Sync();

                Assert.Equal("Ferry" + later, Desktop.GetApplicationRecord(Calendar, Assert.Single((List<string>)Desktop.GetApplicationRecordIDs(Calendar))));
            });
        }

        [Fact]
        public void PendingTaskFilterKeepsACompletedTaskOutOfTheNextSync()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                // As CreatePendingTaskFilter makes it: completed equal to no (a false BoolValue is left unset).
                FilterField completed = SaveOptionFilter(SyncAppType.Tasks, 205, "TORRORA Boolean Filter", Filter.eComparisonOperator.IS_EQUAL, "Creator", "SyncOnlyPendingTasks",
                    "Internal", "1");
                Assert.Equal(FilterField.eFieldType.BoolField, completed.GetFieldType());
                Handheld.AddApplicationRecord(Tasks, "Pay rent||1");
                Handheld.AddApplicationRecord(Tasks, "Call Bob");

                Sync();

                Assert.Equal("Call Bob", Desktop.GetApplicationRecord(Tasks, Assert.Single((List<string>)Desktop.GetApplicationRecordIDs(Tasks))));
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
        public void ReplaceAllSyncAnsweredWithOneSideLeavesTheOtherEqualToIt()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Desktop.AddApplicationRecord(Contacts, "Alice");
                Handheld.AddApplicationRecord(Contacts, "Bob");
                // Replace all to the device, as CalneVio.DataSync.PiSynchFacade saves the category and starts the sync; its full-sync answer
                // overwrites the device's records, those of the contract's default application (here the desktop stand-in).
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                contract.SyncType = SyncType.Clone;
                contract.OneWaySyncDirection = OneWaySyncDirection.SsoToDevice;
                contract.FullSync = true;
                Assert.True(contract.Save());
                DialogAnswer.Give(XCPCConstants.IDD_UI_FullSyncDelConfirm, SyncEventReturn.ReturnOK, (int)FullSyncOverwriteOption.DeviceSyncApplicationRecords);

                Sync();

                Assert.Equal(new[] { "Bob" }, Records(Handheld));
                Assert.Equal(Records(Handheld), Records(Desktop));
            });
        }

        [Fact]
        public void CancelledConfirmationLeavesBothSidesUnchanged()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Desktop.AddApplicationRecord(Contacts, "Alice");
                Handheld.AddApplicationRecord(Contacts, "Bob");
                DialogAnswer.Give(XCPCConstants.PreviewID, SyncEventReturn.ReturnCancel, 0);

                Sync();

                Assert.Equal(new[] { "Alice" }, Records(Desktop));
                Assert.Equal(new[] { "Bob" }, Records(Handheld));
                Assert.Equal(ErrorID.ERR_UserCancel, SyncAPI.Error.Code);
            });
        }

        [Fact]
        public void OneWayThenTwoWaySyncCarriesTheReceivingSidesOwnChange()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                string id = Desktop.AddApplicationRecord(Contacts, "Alice");
                Sync();
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                contract.SyncType = SyncType.OneWaySync;
                contract.OneWaySyncDirection = OneWaySyncDirection.DefaultToOther;
                Assert.True(contract.Save());
                Handheld.UpdateApplicationRecord(Contacts, Handheld.GetApplicationRecordIdAt(Contacts, 0), "Alice at work");
                Sync();
                contract.SyncType = SyncType.TwoWaySync;
                Assert.True(contract.Save());
                Sync();

                Assert.Equal("Alice at work", Desktop.GetApplicationRecord(Contacts, id));
                // Where CalneVio.DataSync.PiSynchFacade reads it (SynchEngine.SyncSummaryFilePath): the engine's user data folder's Log.
                SyncResultsSummary summary = SyncSummaryUtil.LoadSyncResults(new FilePath(Path.Combine(SyncObject.Instance.GetUserDataPath(), "Log", "SyncSummary.xml")));
                SyncResultsCategory contacts = summary.Categories.Single(c => c.Category == PiCategory.Contacts);
                // The first datasource (the desktop stand-in) received the handheld's change.
                Assert.Equal(new[] { 1, 0 }, new[] { contacts.NumUpdatedDevice, contacts.NumUpdatedDesktop });
            });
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

        /// <summary>
        /// An option's filter saved as CalneVio.DataSync.PiSynchFacade's SyncFilterManager saves it (its FilterInfo.SetField naming the custom filter),
        /// on the filterable field of that id, and read back by its name and properties; returns the field.
        /// </summary>
        private static FilterField SaveOptionFilter(SyncAppType type, int fieldId, string name, Filter.eComparisonOperator comparison, params string[] properties)
        {
            Contract contract = SyncAPI.ActiveProfile.GetContract(type);
            FilterField field = ((List<FilterField>)SyncObject.Instance.GetFilterableFieldsForContract(contract, false)).Single(f => (f.GetFlags() & 0xFFFF) == fieldId);
            Filter filter = new Filter(contract.ContractId) { FieldId = field.GetId(), FieldName = field.ToString(), Type = Filter.eFilterType.TYPE_CUSTOM,
                CustomFilterName = name, ComparisonOperator = comparison, AndOrOperator = Filter.eAndOrOperators.AND };
            for (int i = 0; i < properties.Length; i += 2)
                filter.CustomFilterProperties[properties[i]] = properties[i + 1];
            filter.CustomFilterProperties["Operator"] = Enum.GetName(typeof(Filter.eComparisonOperator), comparison);
            FilterList filters = SyncObject.Instance.GetFilterList(contract);
            Assert.True(filters.InsertFilter(0, filter));
            contract.ApplyFiltersToDefaultSyncApp = false;
            Assert.True(filters.RemapFilters(false));
            Assert.True(filters.Save());
            Filter saved = SyncObject.Instance.GetFilterList(contract).GetFilterAtIndex(0);
            Assert.Equal(new[] { name, comparison.ToString() }, new[] { saved.CustomFilterName, saved.ComparisonOperator.ToString() });
            Assert.Equal(filter.CustomFilterProperties, saved.CustomFilterProperties);
            return field;
        }

        private static string[] Records(Translator translator)
        {
            return ((List<string>)translator.GetApplicationRecordIDs(Contacts)).Select(id => translator.GetApplicationRecord(Contacts, id)).ToArray();
        }

        /// <summary>
        /// Answers one engine dialog with what iAnywhere.SyncApi's listener hands back from the facade's handler (under
        /// Mono the listener's own call to the handler fails): continue or cancel, and the option chosen.
        /// </summary>
        private sealed class DialogAnswer : _IRXCPCSyncEvents
        {
            private readonly int _dialogId, _answer, _option;

            private DialogAnswer(int dialogId, SyncEventReturn answer, int option)
            {
                _dialogId = dialogId;
                _answer = (int)answer;
                _option = option;
            }

            /// <summary>Advises the answer on the engine's message source, after iAnywhere.SyncApi's listener.</summary>
            internal static void Give(int dialogId, SyncEventReturn answer, int option)
            {
                Guid events = typeof(_IRXCPCSyncEvents).GUID;
                IConnectionPoint point;
                int cookie;
                ((IConnectionPointContainer)SyncObject.Instance._fireMessageToUI).FindConnectionPoint(ref events, out point);
                point.Advise(new DialogAnswer(dialogId, answer, option), out cookie);
            }

            public void OnShowDialog(XCPCSyncDialogInfo pDialogInfo, ref int pnParam, ref int pnReturn)
            {
                if (pDialogInfo.DialogId != _dialogId)
                    return;
                pnParam = _answer;
                pnReturn = _option;
            }

            public void OnShowMsg(XCPCSyncMsgInfo pMsgInfo, ref int pnReturn, ref int pnButtons) { }
            public void OnShowStatusWnd(IRStatusWndInfo pStatusWndInfo) { }
            public void OnHideStatusWnd(IRStatusWndInfo pStatusWndInfo) { }
            public void OnUpdateStatusWnd(IRStatusWndInfo pStatusWndInfo) { }
            public void OnDestroyStatusWnd() { }
            public void OnSyncEngineStatusChanged(int nNewState) { }
            public void OnInvokeAssemblyInteraction(XCPCSyncInvokeAssemblyInteractionInfo pInteractionInfo, ref int pnReturn) { }
        }
    }
}
