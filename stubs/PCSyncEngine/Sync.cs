// Stand-in for the native PC sync engine's sync control (IRSyncEngine2), status window and event
// connection points: a sync runs on the engine's own thread between the two applications of every
// selected contract of the active profile and raises the status window events to the advised sinks.
namespace PCSyncEngine
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using NorriRix;

    public partial class SyncEngineObject
    {
        private readonly Engine _engine;
        internal readonly ManualResetEvent Done = new ManualResetEvent(true);
        internal readonly Dictionary<int, ConflictsObject> Conflicts = new Dictionary<int, ConflictsObject>();
        internal readonly FireMessageObject FireMessage = new FireMessageObject();
        // Per contract: linked record ids (app 1 id -> app 2 id) and each record's text at the last sync.
        private readonly Dictionary<int, Dictionary<string, string>> _links = new Dictionary<int, Dictionary<string, string>>();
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
            for (int i = 0; i < contracts.Count; i++)
            {
                int[] counts = SyncContract(contracts[i]);
                final.Counts.Add(counts);
                status.Update(contracts.Count, i + 1, "Synchronized " + counts[0] + " new, " + counts[1] + " changed, " + counts[2] + " deleted records");
                status.Raise(sink => sink.OnUpdateStatusWnd((IRStatusWndInfo)ComObject.Wrap(status)));
            }
            status.Raise(sink => sink.OnHideStatusWnd((IRStatusWndInfo)ComObject.Wrap(status)));
            status.Raise(sink => sink.OnDestroyStatusWnd());
            Done.Set();
        }

        /// <summary>
        /// Two-way sync of one contract. Returns the counts { new, changed, deleted, conflicts }.
        /// A record changed on both sides is resolved by the contract's resolution method: the
        /// preferred translator's record wins (1), it is left alone (2) or listed as a conflict (3).
        /// </summary>
        private int[] SyncContract(ContractObject contract)
        {
            int type1, type2;
            TranslatorObject trans1 = _engine.TranslatorOfApp(contract.App1Id, out type1);
            TranslatorObject trans2 = _engine.TranslatorOfApp(contract.App2Id, out type2);
            Dictionary<string, string> side1 = trans1.Records[type1], side2 = trans2.Records[type2];
            Dictionary<string, string> links;
            if (!_links.TryGetValue(contract.Id, out links)) _links[contract.Id] = links = new Dictionary<string, string>();
            ConflictsObject conflicts = new ConflictsObject(contract.Id, contract.App1Id, contract.App2Id);
            int added = 0, changed = 0, deleted = 0;

            foreach (KeyValuePair<string, string> link in new List<KeyValuePair<string, string>>(links))
            {
                bool has1 = side1.ContainsKey(link.Key), has2 = side2.ContainsKey(link.Value);
                if (!has1 || !has2)
                {
                    side1.Remove(link.Key);
                    side2.Remove(link.Value);
                    links.Remove(link.Key);
                    deleted++;
                    continue;
                }
                bool changed1 = side1[link.Key] != _lastSynced[link.Key], changed2 = side2[link.Value] != _lastSynced[link.Value];
                if (changed1 && changed2 && side1[link.Key] != side2[link.Value])
                {
                    if (contract.ResolutionMethod == 3)
                        conflicts.Add(link.Key, link.Value, side1[link.Key], side2[link.Value]);
                    else if (contract.ResolutionMethod == 1 && contract.PreferredTransId == trans2.Id)
                        side1[link.Key] = side2[link.Value];
                    else if (contract.ResolutionMethod == 1)
                        side2[link.Value] = side1[link.Key];
                    changed++;
                }
                else if (changed1)
                {
                    side2[link.Value] = side1[link.Key];
                    changed++;
                }
                else if (changed2)
                {
                    side1[link.Key] = side2[link.Value];
                    changed++;
                }
            }
            foreach (string id in new List<string>(side1.Keys))
            {
                if (links.ContainsKey(id)) continue;
                links[id] = trans2.AddRecord(type2, side1[id]);
                added++;
            }
            foreach (string id in new List<string>(side2.Keys))
            {
                if (links.ContainsValue(id)) continue;
                links[trans1.AddRecord(type1, side2[id])] = id;
                added++;
            }
            foreach (KeyValuePair<string, string> link in links)
            {
                if (conflicts.Has(link.Key)) continue;
                _lastSynced[link.Key] = side1[link.Key];
                _lastSynced[link.Value] = side2[link.Value];
            }
            Conflicts[contract.Id] = conflicts;
            return new[] { added, changed, deleted, conflicts.Count };
        }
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

    /// <summary>Counts of the last sync, one { new, changed, deleted, conflicts } entry per contract.</summary>
    public class FinalStatusObject
    {
        internal readonly List<int[]> Counts = new List<int[]>();
        public int Count { get { return Counts.Count; } }
        public int ProfileId { get; set; }
        public string ErrorDesc { get { return ""; } }
        public int ErrorCode { get { return 0; } }
        public int ContainsEarlyConflictInformation { get { return 0; } }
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

        public int StatusWndState { get; private set; }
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
