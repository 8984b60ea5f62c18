// Stand-in for the native PC sync engine (COM ProgID XTNDConnect.PCSync3.<OEM>): the engine object,
// its user, profiles, contracts, translators with their applications and records, preferences (those of
// its user data folder; the log settings answer the folder's Log until set) and product paths, all held
// in memory. A contract added for an application type takes again the id of the one last removed for it,
// so a contract restored from its backup is found under its old id.
namespace XTNDConnect.PCSync3
{
    /// <summary>The engine under the ProgID XTNDConnect.PCSync3.CalneVio (the Sync API finds it by that name).</summary>
    public class CalneVio : PCSyncEngine.Engine
    {
    }
}

namespace PCSyncEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using NorriRix;

    public partial class Engine : XCPCSync3, IRXCPCSync3Log, IRXCPCSync3ConflictsAndErrors
    {
        /// <summary>The engine created last (the test fixture waits on its syncs).</summary>
        public static Engine Current { get; private set; }

        internal readonly List<TranslatorObject> TranslatorList = new List<TranslatorObject>();
        internal readonly UserObject User = new UserObject();
        /// <summary>The preference store outlives an engine object, as the engine's files in its user data folder do.</summary>
        internal static readonly Preferences Prefs = new Preferences();
        internal readonly StatusWindowObject Status = new StatusWindowObject();
        internal readonly SyncEngineObject Sync;
        internal readonly List<string> LogLines = new List<string>();
        internal bool LoggedIn;

        public Engine()
        {
            Current = this;
            Prefs.Open(UserDataPath);
            Sync = new SyncEngineObject(this);
            // The desktop PIM (the product's required translator) and the handheld, each with contacts,
            // calendar and tasks.
            TranslatorList.Add(new TranslatorObject(1, RequiredTranslatorType, "DesktopPIM", "Desktop PIM"));
            TranslatorList.Add(new TranslatorObject(2, 200, "Handheld", "Handheld"));
            AddHostTranslators();
        }

        internal const int RequiredTranslatorType = 100;

        /// <summary>Waits until the sync started last has ended.</summary>
        public bool WaitForSyncEnd(int milliseconds)
        {
            return Sync.Done.WaitOne(milliseconds);
        }

        public void Login() { LoggedIn = true; }
        public void Logout() { LoggedIn = false; }
        public void InitializeUserData(string LanguageCode) { Prefs.Values["1:/Settings/LanguageId"] = LanguageCode; }
        public void RegisterTranslators() { }
        public void ResetTranslators() { }
        public void ChangeLogSettings() { }
        public SyncEngine2 SyncEngine2 { get { return (SyncEngine2)ComObject.Wrap(Sync); } }
        public IRTranslators Translators { get { return (IRTranslators)ComObject.Wrap(new TranslatorsObject(TranslatorList)); } }
        public int ProductRequiredTranslatorType { get { return RequiredTranslatorType; } }
        public StatusWnd StatusWindow { get { return (StatusWnd)ComObject.Wrap(Status); } }
        public string ClientDisplayName { get; set; }
        public int ClientWnd { get; set; }
        public object CurrentUser { get { return ComObject.Wrap(User); } }
        public IRPreferencesManager PreferencesManager { get { return (IRPreferencesManager)ComObject.Wrap(Prefs); } }
        public object ProductPaths { get { return ComObject.Wrap(new ProductPathsObject()); } }

        public void Log(int LogLevel, string Message) { lock (LogLines) LogLines.Add(Message); }
        public void RecycleLog() { lock (LogLines) LogLines.Clear(); }

        public ConflictInformation get_ConflictInformation(int ContractId)
        {
            ConflictsObject conflicts;
            Sync.Conflicts.TryGetValue(ContractId, out conflicts);
            return (ConflictInformation)ComObject.Wrap(conflicts ?? new ConflictsObject(ContractId, 0, 0));
        }

        public ErrorInformation get_ErrorInformation(int ContractId) { return (ErrorInformation)ComObject.Wrap(new ErrorsObject()); }
        public DeleteConfirmation DeleteConfirmation { get { return (DeleteConfirmation)ComObject.Wrap(new DeleteConfirmationObject()); } }

        internal TranslatorObject TranslatorOfApp(int appId, out int appType)
        {
            foreach (TranslatorObject t in TranslatorList)
                foreach (TransAppObject a in t.Apps)
                    if (a.Id == appId) { appType = a.Type; return t; }
            appType = 0;
            return null;
        }

        internal TranslatorObject Translator(int transId)
        {
            return TranslatorList.Find(t => t.Id == transId);
        }
    }

    public class UserObject
    {
        internal readonly ProfilesObject ProfileList = new ProfilesObject();
        public Profiles Profiles { get { return (Profiles)ComObject.Wrap(ProfileList); } }
    }

    public class ProfilesObject
    {
        internal readonly List<ProfileObject> List = new List<ProfileObject>();
        private int _nextId = 1;
        public int Count { get { return List.Count; } }
        public int ActiveProfile { get; set; }
        public Profile get_Item(int Index) { return (Profile)ComObject.Wrap(List[Index]); }
        public Profile get_Profile(int ProfileId) { return (Profile)ComObject.Wrap(List.Find(p => p.Id == ProfileId)); }
        public Profile Add(string ProfileName, int DefProfile)
        {
            ProfileObject profile = new ProfileObject(_nextId++, ProfileName);
            List.Add(profile);
            return (Profile)ComObject.Wrap(profile);
        }
    }

    public class ProfileObject
    {
        internal readonly ContractsObject ContractList = new ContractsObject();
        internal bool Deleted;
        internal ProfileObject(int id, string name) { Id = id; Name = name; }
        public int Id { get; private set; }
        public string Name { get; set; }
        public string DataSourceId { get; set; }
        public string DeviceType { get; set; }
        public string CustomData { get; set; }
        public int GuiForceFullSync { get; set; }
        public Contracts Contracts { get { return (Contracts)ComObject.Wrap(ContractList); } }
        public void Save() { }
        public void Delete() { Deleted = true; }
        public int IsDeleted() { return Deleted ? 1 : 0; }
        public void ResetContracts() { ContractList.List.Clear(); }
    }

    public class ContractsObject
    {
        private static int _nextId = 1;
        // Per application type, the id of the contract last removed, which the next contract of that type takes again.
        private readonly Dictionary<int, int> _removedIds = new Dictionary<int, int>();
        internal readonly List<ContractObject> List = new List<ContractObject>();
        public int Count { get { return List.Count; } }
        public Contract get_Item(int Index) { return (Contract)ComObject.Wrap(List[Index]); }
        public Contract get_Contract(int ContractId) { return (Contract)ComObject.Wrap(List.Find(c => c.Id == ContractId)); }
        public void Remove(int ContractId)
        {
            int type;
            foreach (ContractObject contract in List.FindAll(c => c.Id == ContractId))
            {
                Engine.Current.TranslatorOfApp(contract.App1Id, out type);
                _removedIds[type] = ContractId;
                List.Remove(contract);
                Engine.Current.Sync.Conflicts.Remove(ContractId);
            }
        }
        public IEnumerator GetEnumerator()
        {
            List<object> contracts = new List<object>();
            foreach (ContractObject c in List) contracts.Add(ComObject.Wrap(c));
            return contracts.GetEnumerator();
        }

        public Contract Add(int App1Id, int App2Id, int TransferMode, string DefMapFileName)
        {
            int type;
            Engine engine = Engine.Current;
            engine.TranslatorOfApp(App1Id, out type);
            int id;
            if (_removedIds.TryGetValue(type, out id)) _removedIds.Remove(type);
            else id = _nextId++;
            ContractObject contract = new ContractObject
            {
                Id = id, App1Id = App1Id, App2Id = App2Id, TransferMode = TransferMode,
                Trans1Id = engine.TranslatorOfApp(App1Id, out type).Id, Trans2Id = engine.TranslatorOfApp(App2Id, out type).Id,
                IsSelected = 1, ResolutionMethod = 3, RemindOnDeleteApp1 = 1, RemindOnDeleteApp2 = 1, SourceAppIsMaster = 1,
            };
            List.Add(contract);
            return (Contract)ComObject.Wrap(contract);
        }
    }

    /// <summary>A contract: the sync settings between two translator applications of one data type.</summary>
    public class ContractObject
    {
        public int Id { get; set; }
        public int App1Id { get; set; }
        public int App2Id { get; set; }
        public int Trans1Id { get; set; }
        public int Trans2Id { get; set; }
        public string CustomData { get; set; }
        public int TransferMode { get; set; }
        public DateTime LastUsed { get; set; }
        public int IsSelected { get; set; }
        public int SyncAppType { get; set; }
        public int SyncStatus { get; set; }
        public int GuiForceFullSync { get; set; }
        public int DevForceFullSync { get; set; }
        public string SrcSubSelection { get; set; }
        public string DstSubSelection { get; set; }
        public int FilterOnAppId { get; set; }
        public int SyncType { get; set; }
        public int PhotoSync { get; set; }
        /// <summary>1 preferred translator wins, 2 ignore, 3 the user resolves (conflict list).</summary>
        public int ResolutionMethod { get; set; }
        public int PreferredTransId { get; set; }
        public int SourceAppIsMaster { get; set; }
        public int DeleteRecordsApp1 { get; set; }
        public int DeleteRecordsApp2 { get; set; }
        public int RemindOnDeleteApp1 { get; set; }
        public int RemindOnDeleteApp2 { get; set; }
        public int ModifiedModifiedAction { get; set; }
        public int ModifiedDeletedAction { get; set; }
        public int DeletedModifiedAction { get; set; }
        public int IsValid { get { return 1; } }
        /// <summary>The contract between its two translators, under which a sync keeps its record links.</summary>
        internal Tuple<int, int, int> Pair { get { return Tuple.Create(Id, Trans1Id, Trans2Id); } }
        public string App1DisplayName { get { return AppDisplayName(App1Id); } }
        public string App2DisplayName { get { return AppDisplayName(App2Id); } }

        private static string AppDisplayName(int appId)
        {
            int type;
            return Engine.Current.TranslatorOfApp(appId, out type).Apps.Find(a => a.Id == appId).DisplayName;
        }
    }

    public class TranslatorsObject
    {
        private readonly List<TranslatorObject> _list;
        internal TranslatorsObject(List<TranslatorObject> list) { _list = list; }
        public int Count { get { return _list.Count; } }
        public IRTranslator get_Item(int Index) { return (IRTranslator)ComObject.Wrap(_list[Index]); }
    }

    /// <summary>A translator with its applications (contacts 1, calendar 2, tasks 3) and their records.</summary>
    public class TranslatorObject
    {
        internal readonly List<TransAppObject> Apps = new List<TransAppObject>();
        internal readonly Dictionary<int, Dictionary<string, string>> Records = new Dictionary<int, Dictionary<string, string>>();
        private int _nextRecord = 1;

        internal TranslatorObject(int id, int type, string name, string displayName)
        {
            Id = id; Type = type; Name = name; ShortName = name; DisplayName = displayName; Description = displayName;
            string[] appNames = { "Contacts", "Calendar", "Tasks" };
            for (int i = 0; i < appNames.Length; i++)
            {
                Apps.Add(new TransAppObject { Id = id * 10 + i + 1, Type = i + 1, Name = appNames[i], DisplayName = appNames[i] });
                Records[i + 1] = new Dictionary<string, string>();
            }
        }

        public int Id { get; private set; }
        public int Type { get; private set; }
        public int Attribute { get { return 0; } }
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public IRTransApps Applications { get { return (IRTransApps)ComObject.Wrap(new TransAppsObject(Apps)); } }

        internal string AddRecord(int appType, string record)
        {
            string id = Name + "-" + _nextRecord++;
            Records[appType][id] = record;
            return id;
        }
    }

    public class TransAppsObject
    {
        private readonly List<TransAppObject> _apps;
        internal TransAppsObject(List<TransAppObject> apps) { _apps = apps; }
        public int Count { get { return _apps.Count; } }
        public IRTransApp get_Item(int Index) { return (IRTransApp)ComObject.Wrap(_apps[Index]); }
    }

    public class TransAppObject
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int Attribute { get { return 0; } }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The preference store: values by scope (or translator) and XPath. A value is checked with the
    /// client's validation interface before it is stored; a refused value fails the call.
    /// </summary>
    public partial class Preferences
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        private PreferencesValidation _validation;

        public void SetValidationInterface(object Scope, PreferencesValidation pValidation) { _validation = pValidation; }

        public void GetElementValue(object Scope, string XPath, ref object pVal) { Get(Key(Scope, XPath), ref pVal); }
        public void GetEncryptedElementValue(object Scope, string XPath, ref object pVal) { Get(Key(Scope, XPath), ref pVal); }
        public void SetElementValue(object Scope, string XPath, object newVal) { Set(Key(Scope, XPath), XPath, newVal); }
        public void SetEncryptedElementValue(object Scope, string XPath, object newVal) { Set(Key(Scope, XPath), XPath, newVal); }
        public void GetTransElementValue(string Translator, string XPath, ref object pVal) { Get(Translator + ":" + XPath, ref pVal); }
        public void GetEncryptedTransElementValue(string Translator, string XPath, ref object pVal) { Get(Translator + ":" + XPath, ref pVal); }
        public void SetEncryptedTransElementValue(string Translator, string XPath, object newVal) { Set(Translator + ":" + XPath, XPath, newVal); }
        public void SetTransElementValue(string Translator, string XPath, object newVal, int OnlyPerformValidation)
        {
            if (OnlyPerformValidation != 0) Validate(XPath, newVal); else Set(Translator + ":" + XPath, XPath, newVal);
        }
        public void Save(object Scope) { }
        public void SaveTrans(string Translator) { }
        public void Revert(object Scope) { }
        public void RevertTrans(string Translator) { }

        private static string Key(object scope, string xpath) { return Convert.ToInt32(scope) + ":" + xpath; }

        private void Get(string key, ref object value)
        {
            object stored;
            if (Values.TryGetValue(key, out stored) || Default(key, out stored)) value = stored;
        }

        private void Set(string key, string xpath, object value)
        {
            Validate(xpath, value);
            Values[key] = value;
        }

        private void Validate(string xpath, object value)
        {
            if (_validation != null && _validation.IsValidValue(xpath, value) == 0)
                throw new COMException("Invalid preference value for " + xpath, unchecked((int)0x80070057));
        }
    }

    public class ProductPathsObject
    {
        public string ApplicationPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public string EnginePath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public string TranslatorsPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public string GetTranslatorPath(string TranslatorName) { return TranslatorsPath; }
        public string GetTranslatorDataPath(string TranslatorName) { return TranslatorsPath; }
    }

    public class ErrorsObject
    {
        public int get_ErrorCount(int nAppId) { return 0; }
        public int get_WarningCount(int nAppId) { return 0; }
    }

    public class DeleteConfirmationObject
    {
        public int GetCount(int nContractId, int nAppId) { return 0; }
    }
}
