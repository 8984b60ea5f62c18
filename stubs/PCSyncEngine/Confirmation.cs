// Stand-in for the native PC sync engine asking its client before it writes: a full sync (the contract's
// GuiForceFullSync) asks which side to overwrite (dialog IDD_UI_FullSyncDelConfirm, with each side's
// record count) and replaces that side with the other one, or merges; the records a contract's sync
// writes into each side are shown in the preview dialog (PreviewID, with a final status the Sync API's
// preview walks) and taken back when it is cancelled; a cancelled sync ends with the user-cancel error.
// Also the engine's user data folder, whose preferences it holds, and its default log settings there.
namespace PCSyncEngine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    public partial class Engine
    {
        /// <summary>
        /// The user data folder the Sync API records for the engine's OEM id (its class name): HKCU
        /// SOFTWARE\Extended Systems\XCPCSync.OEM\&lt;OEM&gt;, value UserDataPath; without it
        /// %APPDATA%\XCPCSync.OEM\&lt;OEM&gt;.
        /// </summary>
        internal string UserDataPath
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Extended Systems\XCPCSync.OEM\" + GetType().Name))
                {
                    string path = key == null ? null : key.GetValue("UserDataPath") as string;
                    return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XCPCSync.OEM", GetType().Name) : path;
                }
            }
        }
    }

    public partial class Preferences
    {
        private const string LogPathKey = "1:/Preferences/Logging/LogPath";
        private string _userDataPath;

        /// <summary>Takes the preferences of the user data folder: another folder than the last starts with none set.</summary>
        internal void Open(string userDataPath)
        {
            if (userDataPath != _userDataPath)
                Values.Clear();
            _userDataPath = userDataPath;
        }

        /// <summary>The folder the engine writes SyncSummary.xml into.</summary>
        internal string LogPath
        {
            get
            {
                object path = null;
                Get(LogPathKey, ref path);
                return path as string;
            }
        }

        /// <summary>
        /// The engine's own log settings (general scope) until the client sets them: the Log folder of the
        /// user data folder, the log file there and the one kept from the sync before.
        /// </summary>
        private bool Default(string key, out object value)
        {
            string log = Path.Combine(_userDataPath, "Log");
            value = key == LogPathKey ? log
                : key == "1:/Preferences/Logging/LogFile" ? Path.Combine(log, "SyncLog.html")
                : key == "1:/Preferences/Logging/PreviousLogFile" ? Path.Combine(log, "PreviousSyncLog.html") : null;
            return value != null;
        }
    }

    public partial class SyncEngineObject
    {
        private const int FullSyncDialogId = 195, PreviewDialogId = 301;
        /// <summary>A dialog's answer: continue (any other answer cancels); a full sync's choice: overwrite app 1's records (2) or app 2's (3), else merge.</summary>
        private const int ContinueSync = 1, OverwriteApp1 = 2, OverwriteApp2 = 3;
        private const int UserCancelError = 14000;

        /// <summary>
        /// Syncs one contract as the user confirms it: returns SyncContract's counts, or null when the user
        /// cancelled. A full sync first asks which side to overwrite, with each side's record count (app 1's
        /// first), and replaces that side with the other one; an answer naming neither merges (the
        /// contract's own sync). The records each side receives then go to the preview dialog; a cancel
        /// there puts both sides, their links and sync states back as they were (conflicts answered since the
        /// last sync are then raised again). A full sync done clears the contract's GuiForceFullSync.
        /// </summary>
        private int[] SyncConfirmed(ContractObject contract, int profileId)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            Dictionary<string, string> before1 = new Dictionary<string, string>(trans1.Records[type1]), before2 = new Dictionary<string, string>(trans2.Records[type2]);
            Dictionary<string, string> synced = new Dictionary<string, string>(_lastSynced), links;
            Dictionary<string, string> beforeLinks = _links.TryGetValue(contract.Pair, out links) ? new Dictionary<string, string>(links) : new Dictionary<string, string>();
            ConflictsObject conflicts;
            Conflicts.TryGetValue(contract.Id, out conflicts);
            int[] counts;
            if (contract.GuiForceFullSync != 0)
            {
                int overwrite = 0;
                if (Ask(new DialogInfo { DialogId = FullSyncDialogId, ContractId = contract.Id, ParamOne = before1.Count, ParamTwo = before2.Count }, ref overwrite) != ContinueSync)
                    return null;
                counts = overwrite == OverwriteApp1 || overwrite == OverwriteApp2 ? Replace(contract, overwrite == OverwriteApp1) : SyncContract(contract);
            }
            else
                counts = SyncContract(contract);
            // Each record's linked record, before or after the sync (record ids are unique across translators).
            Dictionary<string, string> linked = new Dictionary<string, string>();
            foreach (Dictionary<string, string> pairs in new[] { beforeLinks, _links[contract.Pair] })
                foreach (KeyValuePair<string, string> link in pairs)
                {
                    linked[link.Key] = link.Value;
                    linked[link.Value] = link.Key;
                }
            PreviewStatusObject preview = new PreviewStatusObject(profileId, contract,
                Pending(before1, trans1.Records[type1], linked), Pending(before2, trans2.Records[type2], linked));
            int unused = 0;
            if (preview.IsEmpty || Ask(new DialogInfo { DialogId = PreviewDialogId, ContractId = contract.Id, ParamOne = ComObject.Wrap(preview) }, ref unused) == ContinueSync)
            {
                contract.GuiForceFullSync = 0;
                return counts;
            }
            Put(trans1.Records[type1], before1);
            Put(trans2.Records[type2], before2);
            Put(_lastSynced, synced);
            _links[contract.Pair] = beforeLinks;
            if (conflicts == null) Conflicts.Remove(contract.Id);
            else Conflicts[contract.Id] = conflicts;
            return null;
        }

        /// <summary>
        /// Full sync that overwrites one side (app 1's records when into1, else app 2's): its records are
        /// deleted, the other side's copied in and linked, and both recorded as synced. Counts as SyncContract.
        /// </summary>
        private int[] Replace(ContractObject contract, bool into1)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            TranslatorObject target = into1 ? trans1 : trans2;
            int type = into1 ? type1 : type2;
            Dictionary<string, string> source = into1 ? trans2.Records[type2] : trans1.Records[type1], links = new Dictionary<string, string>();
            int deleted = target.Records[type].Count, added = 0;
            target.Records[type].Clear();
            foreach (KeyValuePair<string, string> record in source)
            {
                if (!Sent(contract, into1 ? contract.App2Id : contract.App1Id, record.Value)) continue;
                added++;
                string copy = target.AddRecord(type, Carried(contract, !into1, record.Value, null));
                links[into1 ? copy : record.Key] = into1 ? record.Key : copy;
                _lastSynced[record.Key] = record.Value;
                _lastSynced[copy] = target.Records[type][copy];
            }
            _links[contract.Pair] = links;
            Conflicts[contract.Id] = new ConflictsObject(contract.Id, contract.App1Id, contract.App2Id);
            int[] written = { added, 0, deleted }, none = new int[3], side1 = into1 ? written : none, side2 = into1 ? none : written;
            return new[] { added, 0, deleted, 0, side1[0], side1[1], side1[2], side2[0], side2[1], side2[2] };
        }

        /// <summary>The records a side receives: { id, linked id, text, N(ew) / M(odified) / D(eleted), text before }.</summary>
        private static List<string[]> Pending(Dictionary<string, string> before, Dictionary<string, string> after, Dictionary<string, string> linked)
        {
            List<string[]> pending = new List<string[]>();
            string old, other;
            foreach (KeyValuePair<string, string> record in after)
                if (!before.TryGetValue(record.Key, out old) || old != record.Value)
                    pending.Add(new[] { record.Key, linked.TryGetValue(record.Key, out other) ? other : "", record.Value, old == null ? "N" : "M", old });
            foreach (KeyValuePair<string, string> record in before)
                if (!after.ContainsKey(record.Key))
                    pending.Add(new[] { record.Key, linked.TryGetValue(record.Key, out other) ? other : "", record.Value, "D", record.Value });
            return pending;
        }

        private static void Put(Dictionary<string, string> into, Dictionary<string, string> from)
        {
            into.Clear();
            foreach (KeyValuePair<string, string> entry in from)
                into[entry.Key] = entry.Value;
        }

        /// <summary>
        /// Shows a dialog to the client and returns its answer (continue unless the user cancelled) with the
        /// option chosen, both of the last sink that answered; a sink that fails answers nothing.
        /// </summary>
        private int Ask(DialogInfo dialog, ref int option)
        {
            int answer = ContinueSync, chosen = option;
            FireMessage.Raise(sink =>
            {
                int ret = answer, output = chosen;
                sink.OnShowDialog(dialog, ref ret, ref output);
                answer = ret;
                chosen = output;
            });
            option = chosen;
            return answer;
        }

        /// <summary>Ends the sync as cancelled by the user: the status window's error state, with the error list the Sync API reads.</summary>
        private void EndCancelled(FinalStatusObject final)
        {
            _engine.Status.StatusWndState |= 1;
            final.ErrorDesc = "<ErrorList><Error><Code>" + UserCancelError + "</Code><ErrorAttributes>KnownErrorWithHardcodedText</ErrorAttributes>" +
                "<Description>Synchronization cancelled</Description><SourceName>Sync</SourceName><SourceLine>0</SourceLine><FormatString></FormatString></Error></ErrorList>";
        }
    }

    /// <summary>
    /// The final status handed with the preview dialog: the one contract about to be written and, per side
    /// (0 app 1, 1 app 2), the records it receives, walked with one cursor (each record shown as one field, its whole
    /// text); a changed record's text before the sync is its diff record.
    /// </summary>
    public class PreviewStatusObject
    {
        private readonly ContractObject _contract;
        private readonly List<string[]>[] _pending;
        private List<string[]> _records;
        private int _cursor;
        private string _before;

        internal PreviewStatusObject(int profileId, ContractObject contract, List<string[]> pending1, List<string[]> pending2)
        {
            ProfileId = profileId;
            _contract = contract;
            _pending = new[] { pending1, pending2 };
        }

        internal bool IsEmpty { get { return _pending[0].Count + _pending[1].Count == 0; } }
        public int Count { get { return 1; } }
        public int ProfileId { get; private set; }
        public int ContainsEarlyConflictInformation { get { return 0; } }
        public int HasRecordInfo() { return 1; }
        public int GetContractIdAt(int nContractIdx) { return Contract(nContractIdx).Id; }
        public int GetAppIdIdAt(int nContractIdx, int nSrcDst) { return nSrcDst == 0 ? Contract(nContractIdx).App1Id : Contract(nContractIdx).App2Id; }
        public void MoveToFirstActionDbRecord(int nContractIdx, int nSrcDst)
        {
            Contract(nContractIdx);
            MoveTo(_pending[nSrcDst], 0);
        }
        public void MoveToFirstMergeConflictDbRecord(int nContractIdx, int nSrcDst) { MoveTo(new List<string[]>(), 0); }
        public void MoveToNextRecord() { MoveTo(_records, _cursor + 1); }
        public int IsRecordNew() { return _records[_cursor][3] == "N" ? 1 : 0; }
        public int IsRecordModified() { return _records[_cursor][3] == "M" ? 1 : 0; }
        public int IsRecordDeleted() { return _records[_cursor][3] == "D" ? 1 : 0; }
        public string GetRecordId() { return _records[_cursor][0]; }
        public string GetLinkedRecordId() { return _records[_cursor][1]; }
        public string GetFieldValue(string bsFieldId) { return _records[_cursor][2]; }
        public int GetFirstFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags)
        {
            pName = "Text"; pFieldId = "1"; pLinkedFieldId = "1"; pIsSummaryField = 1; pIsModified = 1; pIsConflicted = 0; pFieldType = "string"; pFieldFlags = 0;
            return 1;
        }
        public int GetNextFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags) { return 0; }

        /// <summary>Goes to the text before the sync of a changed record the side receives; other records have none.</summary>
        public void GoToDiffDbRecord(int nContractIdx, int nSrcDst, string bstrRecId)
        {
            Contract(nContractIdx);
            string[] record = _pending[nSrcDst].Find(r => r[0] == bstrRecId && r[3] == "M");
            if (record == null) throw new COMException("No such record", unchecked((int)0x80004005));
            _before = record[4];
        }
        public int GetFirstDiffDbFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags)
        {
            return GetFirstFieldInformation(ref pName, ref pFieldId, ref pLinkedFieldId, ref pIsSummaryField, ref pIsModified, ref pIsConflicted, ref pFieldType, ref pFieldFlags);
        }
        public int GetNextDiffDbFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags) { return 0; }
        public string GetDiffDbFieldValue(string bsFieldId) { return _before; }

        private ContractObject Contract(int index)
        {
            if (index != 0) throw new COMException("No such contract", unchecked((int)0x80004005));
            return _contract;
        }

        /// <summary>Like the engine's cursor, a move past the last record fails.</summary>
        private void MoveTo(List<string[]> records, int at)
        {
            if (records == null || at >= records.Count) throw new COMException("No more records", unchecked((int)0x80004005));
            _records = records;
            _cursor = at;
        }
    }
}
