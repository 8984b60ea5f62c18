// Stand-in for the native PC sync engine's sync control (IRSyncEngine2), status window and event
// connection points: a sync runs on the engine's own thread between the two applications of every
// selected contract of the active profile (both ways, or one way from the master application; a full
// sync and the confirmation before writing are in Confirmation.cs), raises the status window events and,
// for records changed on both sides, the conflict dialog to the advised sinks, applies the actions chosen
// there and counts them, stops before the next contract when the status window is cancelled, and writes
// SyncSummary.xml into the log folder (by default the user data folder's Log). It sends only the records
// that the contract's filters let through, and carries only the fields its mapping links (Fields.cs).
namespace PCSyncEngine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Xml.Linq;
    using System.Threading;
    using NorriRix;

    public partial class SyncEngineObject
    {
        private readonly Engine _engine;
        internal readonly ManualResetEvent Done = new ManualResetEvent(true);
        internal readonly Dictionary<int, ConflictsObject> Conflicts = new Dictionary<int, ConflictsObject>();
        internal readonly FireMessageObject FireMessage = new FireMessageObject();
        // Per contract: linked record ids (app 1 id -> app 2 id) and each record's text at the last sync.
        private readonly Dictionary<Tuple<int, int, int>, Dictionary<string, string>> _links = new Dictionary<Tuple<int, int, int>, Dictionary<string, string>>();
        private readonly Dictionary<string, string> _lastSynced = new Dictionary<string, string>();

        internal SyncEngineObject(Engine engine) { _engine = engine; }

        public string DefMapConstantsFile { get; set; }
        public string DefMapRulesFile { get; set; }
        public FireMessageToUI FireMessageToUI { get { return (FireMessageToUI)ComObject.Wrap(FireMessage); } }
        public void Open() { }
        public void Close() { }
        public string GetStringFromResource(int ResourceID) { return "String " + ResourceID; }

        public void GetRecordIDsFromTrans(int TransId, int AppType, ref object[] psaRecords)
        {
            psaRecords = new List<string>(_engine.Translator(TransId).Records[AppType].Keys).ToArray();
        }
        public string GetRecordFromTrans(int TransId, int AppType, string RecordId) { return _engine.Translator(TransId).Records[AppType][RecordId]; }
        public string AddRecordToTrans(int TransId, int AppType, string Record) { return _engine.Translator(TransId).AddRecord(AppType, Record); }
        public void UpdateRecordToTrans(int TransId, int AppType, string RecordId, string Record) { _engine.Translator(TransId).Records[AppType][RecordId] = Record; }
        public void DeleteRecordFromTrans(int TransId, int AppType, string RecordId) { _engine.Translator(TransId).Records[AppType].Remove(RecordId); }

        /// <summary>Starts the sync of the active profile on the engine's thread and returns.</summary>
        public void StartSync()
        {
            ProfilesObject profiles = _engine.User.ProfileList;
            ProfileObject profile = profiles.List.Find(p => p.Id == profiles.ActiveProfile);
            Done.Reset();
            new Thread(() => Run(profile)) { IsBackground = true }.Start();
        }

        private void Run(ProfileObject profile)
        {
            StatusWindowObject status = _engine.Status;
            FinalStatusObject final = new FinalStatusObject { ProfileId = profile.Id };
            status.Begin(final);
            status.Raise(sink => sink.OnShowStatusWnd((IRStatusWndInfo)ComObject.Wrap(status)));
            List<ContractObject> contracts = profile.ContractList.List.FindAll(c => c.IsSelected != 0);
            XElement summary = new XElement("SyncSummary");
            for (int i = 0; i < contracts.Count; i++)
            {
                // A cancel (the status window's, or a dialog answered so) stops the sync before the next contract.
                int[] counts = status.Cancelled != 0 ? null : SyncConfirmed(contracts[i], profile.Id);
                if (counts == null)
                    break;
                final.Counts.Add(counts);
                final.Conflicts.Add(Conflicts[contracts[i].Id]);
                status.Update(contracts.Count, i + 1, "Synchronized " + counts[0] + " new, " + counts[1] + " changed, " + counts[2] + " deleted records");
                status.Raise(sink => sink.OnUpdateStatusWnd((IRStatusWndInfo)ComObject.Wrap(status)));
            }
            bool cancelled = status.Cancelled != 0 || final.Counts.Count < contracts.Count;
            // Records changed on both sides: the user resolves them in the conflict dialog (a sink that
            // fails leaves them unresolved), and the actions chosen there decide each record.
            ContractObject conflicting = cancelled ? null : contracts.Find(c => Conflicts[c.Id].Count > 0);
            if (conflicting != null)
            {
                final.ContainsEarlyConflictInformation = 1;
                DialogInfo dialog = new DialogInfo { DialogId = ConflictDialogId, ContractId = conflicting.Id, ParamOne = ComObject.Wrap(final) };
                FireMessage.Raise(sink => { int ret = 0, output = 0; sink.OnShowDialog(dialog, ref ret, ref output); });
                for (int i = 0; i < contracts.Count; i++)
                {
                    int[] into1 = new int[3], into2 = new int[3];
                    Resolve(contracts[i], Conflicts[contracts[i].Id], into1, into2);
                    for (int k = 0; k < 3; k++)
                    {
                        final.Counts[i][k] += into1[k] + into2[k];
                        final.Counts[i][4 + k] += into1[k];
                        final.Counts[i][7 + k] += into2[k];
                    }
                }
            }
            for (int i = 0; i < final.Counts.Count; i++)
                summary.Add(Summary(contracts[i], final.Counts[i]));
            if (cancelled)
                EndCancelled(final);
            string logPath = Engine.Prefs.LogPath;
            if (!string.IsNullOrEmpty(logPath))
            {
                Directory.CreateDirectory(logPath);
                summary.Save(Path.Combine(logPath, "SyncSummary.xml"));
            }
            status.Raise(sink => sink.OnHideStatusWnd((IRStatusWndInfo)ComObject.Wrap(status)));
            status.Raise(sink => sink.OnDestroyStatusWnd());
            Done.Set();
        }

        private const int ConflictDialogId = 300;

        /// <summary>
        /// Sync of one contract: two-way, or (any other sync type) one-way from the master application
        /// (app 1 when SourceAppIsMaster is 1, else app 2). Returns the counts { new, changed, deleted,
        /// conflicts } and, per side, what was written into it { new, changed, deleted } for app 1, then app 2.
        /// A record changed on both sides is resolved by the contract's resolution method: the
        /// preferred translator's record wins (1), it is left alone (2) or listed as a conflict (3).
        /// Conflicts left from the last sync are first resolved by the actions chosen since.
        /// </summary>
        private int[] SyncContract(ContractObject contract)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            Dictionary<string, string> side1 = trans1.Records[type1], side2 = trans2.Records[type2];
            Dictionary<string, string> links;
            if (!_links.TryGetValue(contract.Pair, out links)) _links[contract.Pair] = links = new Dictionary<string, string>();
            int[] into1 = new int[3], into2 = new int[3];
            ConflictsObject previous;
            if (Conflicts.TryGetValue(contract.Id, out previous)) Resolve(contract, previous, into1, into2);
            ConflictsObject conflicts = new ConflictsObject(contract.Id, contract.App1Id, contract.App2Id);
            bool oneWay = contract.SyncType != 0, from1 = !oneWay || contract.SourceAppIsMaster == 1, from2 = !oneWay || contract.SourceAppIsMaster != 1;
            // Records changed but not sent (on the receiving side of a one-way sync, or held back by the filters): they stay pending.
            HashSet<string> kept = new HashSet<string>();

            foreach (KeyValuePair<string, string> link in new List<KeyValuePair<string, string>>(links))
            {
                bool has1 = side1.ContainsKey(link.Key), has2 = side2.ContainsKey(link.Value);
                if (!has1 && !from1 || !has2 && !from2)
                {
                    // Deleted on the receiving side of a one-way sync only: the master's record goes over again.
                    links.Remove(link.Key);
                    continue;
                }
                if (!has1 || !has2)
                {
                    if (has1) into1[2]++;
                    if (has2) into2[2]++;
                    side1.Remove(link.Key);
                    side2.Remove(link.Value);
                    links.Remove(link.Key);
                    continue;
                }
                bool changed1 = from1 && side1[link.Key] != _lastSynced[link.Key] && Sent(contract, contract.App1Id, side1[link.Key]),
                    changed2 = from2 && side2[link.Value] != _lastSynced[link.Value] && Sent(contract, contract.App2Id, side2[link.Value]);
                if (!changed1 && !changed2 && side1[link.Key] != _lastSynced[link.Key]) kept.Add(link.Key);
                if (!changed1 && !changed2 && side2[link.Value] != _lastSynced[link.Value]) kept.Add(link.Value);
                if (changed1 && changed2 && side1[link.Key] != side2[link.Value])
                {
                    if (contract.ResolutionMethod == 3)
                        conflicts.Add(link.Key, link.Value, side1[link.Key], side2[link.Value]);
                    else if (contract.ResolutionMethod == 1 && contract.PreferredTransId == trans2.Id)
                    {
                        side1[link.Key] = Carried(contract, false, side2[link.Value], side1[link.Key]);
                        into1[1]++;
                    }
                    else if (contract.ResolutionMethod == 1)
                    {
                        side2[link.Value] = Carried(contract, true, side1[link.Key], side2[link.Value]);
                        into2[1]++;
                    }
                }
                else if (changed1)
                {
                    side2[link.Value] = Carried(contract, true, side1[link.Key], side2[link.Value]);
                    into2[1]++;
                }
                else if (changed2)
                {
                    side1[link.Key] = Carried(contract, false, side2[link.Value], side1[link.Key]);
                    into1[1]++;
                }
            }
            foreach (string id in new List<string>(side1.Keys))
            {
                if (!from1 || links.ContainsKey(id) || !Sent(contract, contract.App1Id, side1[id])) continue;
                links[id] = trans2.AddRecord(type2, Carried(contract, true, side1[id], null));
                into2[0]++;
            }
            foreach (string id in new List<string>(side2.Keys))
            {
                if (!from2 || links.ContainsValue(id) || !Sent(contract, contract.App2Id, side2[id])) continue;
                links[trans1.AddRecord(type1, Carried(contract, false, side2[id], null))] = id;
                into1[0]++;
            }
            foreach (KeyValuePair<string, string> link in links)
            {
                if (conflicts.Has(link.Key)) continue;
                if (!kept.Contains(link.Key)) _lastSynced[link.Key] = side1[link.Key];
                if (!kept.Contains(link.Value)) _lastSynced[link.Value] = side2[link.Value];
            }
            Conflicts[contract.Id] = conflicts;
            return new[] { into1[0] + into2[0], into1[1] + into2[1], into1[2] + into2[2], conflicts.Count,
                into1[0], into1[1], into1[2], into2[0], into2[1], into2[2] };
        }

        /// <summary>
        /// Applies the action chosen for each unresolved conflict (app 1's, else app 2's): overwrite app 1
        /// (0x40) or app 2 (0x80) with the other side's record, or copy both (0x2); ignore (0x1) leaves it.
        /// What is written is counted { new, changed, deleted } on the side written (into1 app 1, into2 app 2).
        /// </summary>
        private void Resolve(ContractObject contract, ConflictsObject conflicts, int[] into1, int[] into2)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            Dictionary<string, string> side1 = trans1.Records[type1], side2 = trans2.Records[type2];
            foreach (string[] record in conflicts.Records)
            {
                string id1 = record[0], id2 = record[1];
                if (conflicts.get_Resolved(contract.App1Id, id1) != 0 || !side1.ContainsKey(id1) || !side2.ContainsKey(id2)) continue;
                int action = conflicts.get_Action(contract.App1Id, id1);
                if (action == 0x1) action = conflicts.get_Action(contract.App2Id, id2);
                if (action == 0x40)
                {
                    side1[id1] = Carried(contract, false, side2[id2], side1[id1]);
                    into1[1]++;
                }
                else if (action == 0x80)
                {
                    side2[id2] = Carried(contract, true, side1[id1], side2[id2]);
                    into2[1]++;
                }
                else if (action == 0x2)
                {
                    into1[0]++;
                    into2[0]++;
                    string copy1 = trans1.AddRecord(type1, Carried(contract, false, side2[id2], null)), copy2 = trans2.AddRecord(type2, Carried(contract, true, side1[id1], null));
                    _links[contract.Pair][copy1] = copy2;
                    _lastSynced[copy1] = side1[copy1];
                    _lastSynced[copy2] = side2[copy2];
                }
                else continue;
                _lastSynced[id1] = side1[id1];
                _lastSynced[id2] = side2[id2];
                conflicts.set_Resolved(contract.App1Id, id1, 1);
            }
        }

        /// <summary>The contract's entry of SyncSummary.xml: both applications and what each received.</summary>
        private XElement Summary(ContractObject contract, int[] counts)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            Func<string, int, XElement> side = (ordinal, at) => new XElement("Datasource", new XAttribute("ordinal", ordinal),
                new XElement("Added", counts[at]), new XElement("Updated", counts[at + 1]), new XElement("Deleted", counts[at + 2]), new XElement("Skipped", 0));
            return new XElement("PIMSync", new XAttribute("type", trans1.Apps.Find(a => a.Id == contract.App1Id).Name),
                new XElement("Datasource", new XAttribute("ordinal", "first"), new XAttribute("translatorid", trans1.Type), new XAttribute("translatorname", trans1.Name)),
                new XElement("Datasource", new XAttribute("ordinal", "second"), new XAttribute("translatorid", trans2.Type), new XAttribute("translatorname", trans2.Name)),
                new XElement("SyncDetails", new XElement("SummaryPostSyncOperations", side("first", 4), side("second", 7)),
                    new XElement("ConflictedRecords", counts[3])));
        }
    }

    /// <summary>A dialog the engine asks its client to show (OnShowDialog).</summary>
    public class DialogInfo : XCPCSyncDialogInfo
    {
        public int DialogId { get; set; }
        public int ContractId { get; set; }
        public object ParamOne { get; set; }
        public object ParamTwo { get; set; }
    }

    /// <summary>Conflicts of one contract from the last sync, with the actions the user chose.</summary>
    public class ConflictsObject
    {
        private readonly int _app1Id, _app2Id;
        private readonly List<string[]> _records = new List<string[]>();   // { id1, id2, text1, text2 }
        private readonly Dictionary<string, int> _actions = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _resolved = new Dictionary<string, int>();

        internal ConflictsObject(int contractId, int app1Id, int app2Id) { ContractId = contractId; _app1Id = app1Id; _app2Id = app2Id; }
        internal void Add(string id1, string id2, string text1, string text2) { _records.Add(new[] { id1, id2, text1, text2 }); }
        internal List<string[]> Records { get { return _records; } }
        internal bool Has(string id1) { return _records.Exists(r => r[0] == id1); }

        public int ContractId { get; private set; }
        public int Count { get { return _records.Count; } }
        public string get_RecordId(int nAppId, int nIndex) { return _records[nIndex][nAppId == _app1Id ? 0 : 1]; }
        public int get_RecordStatus(int nAppId, string bstrRecId) { return 3; }
        public int get_PossibleActions(int nAppId, string bstrRecId) { return 0x1 | 0x2 | 0x40 | 0x80; }
        public int get_Action(int nAppId, string bstrRecId) { int a; return _actions.TryGetValue(nAppId + ":" + bstrRecId, out a) ? a : 0x1; }
        public void set_Action(int nAppId, string bstrRecId, int pVal) { _actions[nAppId + ":" + bstrRecId] = pVal; }
        public int get_Resolved(int nAppId, string bstrRecId) { int r; return _resolved.TryGetValue(nAppId + ":" + bstrRecId, out r) ? r : 0; }
        public void set_Resolved(int nAppId, string bstrRecId, int pVal) { _resolved[nAppId + ":" + bstrRecId] = pVal; }
        public int IsConflictingRecord(int nAppId, string bstrRecId) { return _records.Exists(r => r[nAppId == _app1Id ? 0 : 1] == bstrRecId) ? 1 : 0; }
        public void GetRecordAsString(int nAppId, int nContractId, string bstrRecId, int nRecStatus, string bstrLinePrefix, ref string pVal)
        {
            string[] record = _records.Find(r => r[nAppId == _app1Id ? 0 : 1] == bstrRecId);
            pVal = record == null ? "" : bstrLinePrefix + record[nAppId == _app1Id ? 2 : 3];
        }
    }

    /// <summary>
    /// Counts of the last sync, one { new, changed, deleted, conflicts } entry per contract, and its
    /// conflicting records, walked with one cursor (each record has one field, its text).
    /// </summary>
    public class FinalStatusObject
    {
        internal readonly List<int[]> Counts = new List<int[]>();
        internal readonly List<ConflictsObject> Conflicts = new List<ConflictsObject>();
        private List<string[]> _cursorRecords;
        private int _cursor, _side;
        public int Count { get { return Counts.Count; } }
        public int ProfileId { get; set; }
        public string ErrorDesc { get; internal set; } = "";
        public int ErrorCode { get { return 0; } }
        public int ContainsEarlyConflictInformation { get; set; }
        public int HasRecordInfo() { return ContainsEarlyConflictInformation; }
        public int GetContractIdAt(int nContractIdx) { return Conflicts[nContractIdx].ContractId; }
        public void MoveToFirstNewRecord(int nContractIdx, int nSrcDst) { MoveTo(new List<string[]>(), nSrcDst); }
        public void MoveToFirstDelRecord(int nContractIdx, int nSrcDst) { MoveTo(new List<string[]>(), nSrcDst); }
        public void MoveToFirstModRecord(int nContractIdx, int nSrcDst) { MoveTo(Conflicts[nContractIdx].Records, nSrcDst); }
        public void MoveToFirstMergeConflictDbRecord(int nContractIdx, int nSrcDst) { MoveTo(Conflicts[nContractIdx].Records, nSrcDst); }
        public void MoveToNextRecord() { MoveTo(_cursorRecords, _side, _cursor + 1); }
        public string GetRecordId() { return _cursorRecords[_cursor][_side]; }
        public string GetLinkedRecordId() { return _cursorRecords[_cursor][1 - _side]; }
        public int GetFieldCount() { return 1; }
        public string GetFieldValue(string bsFieldId) { return _cursorRecords[_cursor][2 + _side]; }
        public int GetFirstFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags)
        {
            pName = "Text"; pFieldId = "1"; pLinkedFieldId = "1"; pIsSummaryField = 1; pIsModified = 1; pIsConflicted = 1; pFieldType = "string"; pFieldFlags = 0;
            return 1;
        }
        public int GetNextFieldInformation(ref string pName, ref string pFieldId, ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, ref string pFieldType, ref int pFieldFlags) { return 0; }

        /// <summary>Like the engine's cursor, a move past the last record fails.</summary>
        private void MoveTo(List<string[]> records, int side, int at = 0)
        {
            if (records == null || at >= records.Count) throw new COMException("No more records", unchecked((int)0x80004005));
            _cursorRecords = records; _side = side; _cursor = at;
        }
        public int get_NewCountAt(int nIdx, int nSrcDst) { return Counts[nIdx][0]; }
        public int get_ModCountAt(int nIdx, int nSrcDst) { return Counts[nIdx][1]; }
        public int get_DelCountAt(int nIdx, int nSrcDst) { return Counts[nIdx][2]; }
        public int get_ConflictCountAt(int nIdx, int nSrcDst) { return Counts[nIdx][3]; }
    }

    /// <summary>The status window: progress and text of the running sync, and its event sinks.</summary>
    public class StatusWindowObject : ConnectionPointsObject
    {
        private FinalStatusObject _final;
        private readonly List<string> _lines = new List<string>();

        internal void Begin(FinalStatusObject final)
        {
            _final = final;
            Cancelled = 0;
            StatusWndState = 0;
            StatusInfoMask = 0;
            _lines.Clear();
        }

        internal void Update(int total, int complete, string text)
        {
            ProgressBarTotal = total;
            ProgressBarComplete = complete;
            SyncPhaseStatusMsg = text;
            _lines.Add(text);
            StatusInfoMask = 1 | 2;
        }

        public int StatusWndState { get; internal set; }
        public int StatusInfoMask { get; private set; }
        public int ProgressBarTotal { get; private set; }
        public int ProgressBarComplete { get; private set; }
        public string SyncPhaseStatusMsg { get; private set; }
        public int SyncPhaseStatusMsgID { get { return 0; } }
        public string EngineDetailStatusMsg { get { return ""; } }
        public int EngineDetailStatusMsgID { get { return 0; } }
        public string TransDetailStatusMsg { get { return ""; } }
        public int TransDetailStatusMsgID { get { return 0; } }
        public int TextLineCount { get { return _lines.Count; } }
        public string get_TextLineAt(int nIndex) { return _lines[nIndex]; }
        public int Cancelled { get; set; }
        public int StatusWindowHandle { get; set; }
        public FinalStatus GetFinalStatusEx() { return (FinalStatus)ComObject.Wrap(_final); }
    }

    /// <summary>The engine's message source (dialogs and message boxes go to the same sinks).</summary>
    public class FireMessageObject : ConnectionPointsObject
    {
    }

    /// <summary>
    /// Connection point container of the engine's source interface _IRXCPCSyncEvents. Like a COM
    /// call into a client sink, a sink's failure goes back to the engine as an error and is dropped.
    /// </summary>
    public class ConnectionPointsObject : IConnectionPoint
    {
        private readonly Dictionary<int, _IRXCPCSyncEvents> _sinks = new Dictionary<int, _IRXCPCSyncEvents>();
        private int _nextCookie = 1;

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IRXCPCSyncEvents).GUID) throw new ArgumentException("CONNECT_E_NOCONNECTION");
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (_sinks)
            {
                pdwCookie = _nextCookie++;
                _sinks[pdwCookie] = (_IRXCPCSyncEvents)pUnkSink;
            }
        }

        public void Unadvise(int dwCookie) { lock (_sinks) _sinks.Remove(dwCookie); }

        internal void Raise(Action<_IRXCPCSyncEvents> call)
        {
            List<_IRXCPCSyncEvents> sinks;
            lock (_sinks) sinks = new List<_IRXCPCSyncEvents>(new HashSet<_IRXCPCSyncEvents>(_sinks.Values));
            foreach (_IRXCPCSyncEvents sink in sinks)
            {
                try { call(sink); }
                catch (Exception) { }
            }
        }

        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_IRXCPCSyncEvents).GUID; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
    }
}
