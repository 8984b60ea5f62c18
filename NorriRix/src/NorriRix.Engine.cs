// Types and members of the engine type library that iAnywhere.SyncApi uses and the decompiled
// interop lacks, written from iAnywhere.SyncApi's calls. The type library is not in the tree: the IIDs and DispIds
// of the interfaces added here are not known, so they carry none (a coclass interface carries the IID
// of its default interface, as tlbimp gives it).
namespace NorriRix
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Each coclass interface adds no members to the interface it extends. Code can therefore name
    /// the coclass type while every call goes through the inherited interface.
    /// </summary>
    [ComImport, Guid("2A058258-B462-485A-A2DF-C7562BAB3567")] public interface Filter : IRFilter { }
    [ComImport, Guid("2414E147-D7A8-40B0-8B75-B1A77219EE0E")] public interface Filters : IRFilters { }
    [ComImport, Guid("A6E9D72D-4907-497C-86B9-B2FF954B1B40")] public interface Filters2 : IRFilters2 { }
    [ComImport, Guid("33BDFB42-B037-49E1-B8BB-2B20756FE5EC")] public interface Field : IRField { }
    [ComImport, Guid("B144FF21-0F15-4D38-B09A-27058D76723A")] public interface Fields : IRFields { }
    [ComImport, Guid("C91A07A1-A8A1-4D8E-BF4F-8465133C7743")] public interface FieldMapping : IRFieldMapping { }
    /// <summary>
    /// Profile extends IRProfile4, so the DeviceType property added below is reachable through
    /// Profile.
    /// </summary>
    [ComImport, Guid("52A159EE-31C4-44D2-B2C4-CE11BC60B272")] public interface Profile : IRProfile4 { }
    [ComImport, Guid("A236DE86-2790-4E4C-8441-E085C61E87DA")] public interface Profiles : IRProfiles { }
    [ComImport, Guid("4FD58636-D616-441B-8E61-981BE8A4000A")] public interface Contracts : IRContracts { }
    /// <summary>
    /// The Count, ProfileId, ErrorDesc and early-conflict members declared below on IRFinalStatusEx
    /// are reached through this interface.
    /// </summary>
    [ComImport, Guid("318F39B3-EF79-4142-A13C-A60350F7FCC0")] public interface FinalStatus : IRFinalStatusEx { }
    [ComImport, Guid("D35F623B-B197-402B-A71F-7596E5816CE5")] public interface StatusWnd : IRStatusWnd { }
    /// <summary>
    /// IRSyncEngine2 returns the FireMessageToUI coclass interface from its FireMessageToUI
    /// property below.
    /// </summary>
    [ComImport, Guid("1654BED9-723F-4F37-B664-FD5AB5504F0E")] public interface SyncEngine2 : IRSyncEngine2 { }
    [ComImport, Guid("F73869E8-920B-4ACF-A4DE-C89A8190BFC1")] public interface FireMessageToUI : IFireMessageToUI { }
    /// <summary>
    /// ErrorInformation and ConflictInformation are what IRXCPCSync3ConflictsAndErrors returns for
    /// a contract id.
    /// </summary>
    [ComImport, Guid("C0FD93A1-36D6-4EB9-A619-E7D2FB8E8913")] public interface ErrorInformation : IRErrorInformation { }
    [ComImport, Guid("A6AF25C3-3786-449E-A7B1-744042DF11D9")] public interface DeleteConfirmation : IRDeleteConfirmation { }
    [ComImport, Guid("80D56386-24CD-4AC0-84AD-32F65CA08E64")] public interface ConflictInformation : IRConflictInformation { }

    /// <summary>First contract interface of ContractClass; callers use its members through IRContract3.</summary>
    public interface IRContract { }
    /// <summary>Coclass interface of ContractClass; callers read it as IRContract3.</summary>
    [ComImport, Guid("BA2C5213-350A-4048-913A-661E9449694E")] public interface Contract : IRContract3 { }
    /// <summary>Supplementary selections of a translator (EnumSuppSelections); iAnywhere.SyncApi does not read them.</summary>
    public interface SuppSelections { }
    /// <summary>Mail filter object handed to SetMailFilters.</summary>
    public interface MailFilterObj { }

    /// <summary>Outgoing (source) interface of the engine's FireMessageToUI and StatusWnd objects.</summary>
    [ComImport, Guid("FA7D498D-34DA-48AB-A8CB-BA19A79A0C93"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IRXCPCSyncEvents
    {
        /// <summary>
        /// The two ref ints let a handler write values back to the engine before the call returns.
        /// </summary>
        void OnShowMsg(XCPCSyncMsgInfo pMsgInfo, ref int pnReturn, ref int pnButtons);
        /// <summary>
        /// pnParam and pnReturn are both ref, so a handler can change each of them.
        /// </summary>
        void OnShowDialog(XCPCSyncDialogInfo pDialogInfo, ref int pnParam, ref int pnReturn);
        /// <summary>
        /// Show, hide and update all receive the same status-window info type, whose members appear
        /// on IRStatusWndInfo below.
        /// </summary>
        void OnShowStatusWnd(IRStatusWndInfo pStatusWndInfo);
        void OnHideStatusWnd(IRStatusWndInfo pStatusWndInfo);
        void OnUpdateStatusWnd(IRStatusWndInfo pStatusWndInfo);
        /// <summary>
        /// Unlike the other status-window events, this one receives no info argument.
        /// </summary>
        void OnDestroyStatusWnd();
        /// <summary>
        /// The new state arrives as a bare int; no enum for its values is declared here.
        /// </summary>
        void OnSyncEngineStatusChanged(int nNewState);
        /// <summary>
        /// Carries the interaction request; pnReturn is ref so the handler's result can go back to
        /// the engine.
        /// </summary>
        void OnInvokeAssemblyInteraction(XCPCSyncInvokeAssemblyInteractionInfo pInteractionInfo, ref int pnReturn);
    }

    /// <summary>
    /// Each delegate repeats the signature of the source method of the same name, ref parameters
    /// included. A handler therefore receives exactly what the engine passes.
    /// </summary>
    public delegate void _IRXCPCSyncEvents_OnShowMsgEventHandler(XCPCSyncMsgInfo pMsgInfo, ref int pnReturn, ref int pnButtons);
    public delegate void _IRXCPCSyncEvents_OnShowDialogEventHandler(XCPCSyncDialogInfo pDialogInfo, ref int pnParam, ref int pnReturn);
    public delegate void _IRXCPCSyncEvents_OnShowStatusWndEventHandler(IRStatusWndInfo pStatusWndInfo);
    public delegate void _IRXCPCSyncEvents_OnHideStatusWndEventHandler(IRStatusWndInfo pStatusWndInfo);
    public delegate void _IRXCPCSyncEvents_OnUpdateStatusWndEventHandler(IRStatusWndInfo pStatusWndInfo);
    public delegate void _IRXCPCSyncEvents_OnDestroyStatusWndEventHandler();
    public delegate void _IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler(int nNewState);
    public delegate void _IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler(XCPCSyncInvokeAssemblyInteractionInfo pInteractionInfo, ref int pnReturn);

    /// <summary>
    /// Event view of the source interface. C# cannot declare tlbimp's event accessors by name, so the
    /// accessors _IRXCPCSyncEvents_EventProvider implements stand here as methods.
    /// </summary>
    public interface _IRXCPCSyncEvents_Event
    {
        /// <summary>
        /// There are eight events here, each with an add_ and remove_ pair that takes the delegate
        /// of the same name, sixteen methods in all.
        /// </summary>
        void add_OnShowMsg(_IRXCPCSyncEvents_OnShowMsgEventHandler value);
        void remove_OnShowMsg(_IRXCPCSyncEvents_OnShowMsgEventHandler value);
        void add_OnShowDialog(_IRXCPCSyncEvents_OnShowDialogEventHandler value);
        void remove_OnShowDialog(_IRXCPCSyncEvents_OnShowDialogEventHandler value);
        void add_OnShowStatusWnd(_IRXCPCSyncEvents_OnShowStatusWndEventHandler value);
        void remove_OnShowStatusWnd(_IRXCPCSyncEvents_OnShowStatusWndEventHandler value);
        void add_OnHideStatusWnd(_IRXCPCSyncEvents_OnHideStatusWndEventHandler value);
        void remove_OnHideStatusWnd(_IRXCPCSyncEvents_OnHideStatusWndEventHandler value);
        void add_OnUpdateStatusWnd(_IRXCPCSyncEvents_OnUpdateStatusWndEventHandler value);
        void remove_OnUpdateStatusWnd(_IRXCPCSyncEvents_OnUpdateStatusWndEventHandler value);
        void add_OnDestroyStatusWnd(_IRXCPCSyncEvents_OnDestroyStatusWndEventHandler value);
        void remove_OnDestroyStatusWnd(_IRXCPCSyncEvents_OnDestroyStatusWndEventHandler value);
        void add_OnSyncEngineStatusChanged(_IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler value);
        void remove_OnSyncEngineStatusChanged(_IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler value);
        void add_OnInvokeAssemblyInteraction(_IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler value);
        void remove_OnInvokeAssemblyInteraction(_IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler value);
    }

    internal sealed partial class _IRXCPCSyncEvents_EventProvider
    {
        /// <summary>Unadvises every helper and releases the connection point (called by Dispose).</summary>
        private void Finalize()
        {
            // Runs under a lock on the provider instance. A null connection point means the
            // teardown has already happened, so a second call returns at once.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                // Every helper's cookie is unadvised before the connection point is released,
                // because Unadvise is a call on that connection point.
                foreach (_IRXCPCSyncEvents_SinkHelper aHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                // Drops this wrapper's reference to the COM connection point.
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                // Clearing both fields is what makes a repeated call stop at the null check above.
                m_aEventSinkHelpers = null;
            }
        }
    }

    /// <summary>Message box request the engine raises through OnShowMsg.</summary>
    public interface XCPCSyncMsgInfo
    {
        /// <summary>
        /// MessageId and Text are read-only, while ReturnValue can also be set.
        /// </summary>
        int MessageId { get; }
        string Text { get; }
        int ReturnValue { get; set; }
    }

    /// <summary>Dialog request the engine raises through OnShowDialog.</summary>
    public interface XCPCSyncDialogInfo
    {
        /// <summary>
        /// Every member is read-only. The two params are typed object, so their types are decided
        /// by the engine at run time.
        /// </summary>
        int DialogId { get; }
        int ContractId { get; }
        object ParamOne { get; }
        object ParamTwo { get; }
    }

    /// <summary>
    /// The module, class and method ids, and the four constructor params, are read-only. The four
    /// method params and ReturnValue can also be set.
    /// </summary>
    public interface IRXCPCSyncInvokeAssemblyInteractionInfo
    {
        string ModuleId { get; }
        string ModulePath { get; }
        string ClassId { get; }
        string MethodId { get; }
        object ConstructorParam1 { get; }
        object ConstructorParam2 { get; }
        object ConstructorParam3 { get; }
        object ConstructorParam4 { get; }
        /// <summary>
        /// The method params have setters, unlike the constructor params above.
        /// </summary>
        object MethodParam1 { get; set; }
        object MethodParam2 { get; set; }
        object MethodParam3 { get; set; }
        object MethodParam4 { get; set; }
        int ReturnValue { get; set; }
    }

    /// <summary>Translator interaction request the engine raises through OnInvokeAssemblyInteraction.</summary>
    public interface XCPCSyncInvokeAssemblyInteractionInfo : IRXCPCSyncInvokeAssemblyInteractionInfo { }
}

namespace NorriRix
{
    using System;

    /// <summary>The engine object (coclass behind ProgID XTNDConnect.PCSync3.&lt;OEM&gt;).</summary>
    public interface XCPCSync3 : IRXCPCSync3 { }

    /// <summary>
    /// Its sub-objects come back as the coclass interfaces above, apart from Translators and
    /// PreferencesManager, which are typed as IR interfaces.
    /// </summary>
    public interface IRXCPCSync3
    {
        void Login();
        void Logout();
        void InitializeUserData(string LanguageCode);
        void RegisterTranslators();
        void ResetTranslators();
        void ChangeLogSettings();
        SyncEngine2 SyncEngine2 { get; }
        IRTranslators Translators { get; }
        int ProductRequiredTranslatorType { get; }
        StatusWnd StatusWindow { get; }
        string ClientDisplayName { get; set; }
        /// <summary>
        /// ClientWnd is typed int, so any value stored here is held in 32 bits.
        /// </summary>
        int ClientWnd { get; set; }
        /// <summary>
        /// CurrentUser and ProductPaths are typed object. Reaching IRUser or IRProductPaths members
        /// through them needs a cast.
        /// </summary>
        object CurrentUser { get; }
        IRPreferencesManager PreferencesManager { get; }
        object ProductPaths { get; }
    }

    public interface IRXCPCSync3Log
    {
        /// <summary>
        /// LogLevel is a bare int; no level constants are declared here.
        /// </summary>
        void Log(int LogLevel, string Message);
        void RecycleLog();
    }

    public interface IRXCPCSync3ConflictsAndErrors
    {
        /// <summary>
        /// These are methods with get_ names taking a ContractId, not properties;
        /// DeleteConfirmation is an ordinary property.
        /// </summary>
        ConflictInformation get_ConflictInformation(int ContractId);
        ErrorInformation get_ErrorInformation(int ContractId);
        DeleteConfirmation DeleteConfirmation { get; }
    }

    public interface IRUser
    {
        /// <summary>
        /// Profiles is the coclass interface over IRProfiles.
        /// </summary>
        Profiles Profiles { get; }
    }

    public interface IRProductPaths
    {
        string ApplicationPath { get; }
        string EnginePath { get; }
        string TranslatorsPath { get; }
        /// <summary>
        /// The two per-translator lookups take the translator's name.
        /// </summary>
        string GetTranslatorPath(string TranslatorName);
        string GetTranslatorDataPath(string TranslatorName);
    }

    /// <summary>
    /// The engine's preference store. The scope travels as a VARIANT: callers pass both the engine's
    /// tagPrefScope and iAnywhere.SyncApi.PreferenceScope (same names and values).
    /// </summary>
    public interface IRPreferencesManager
    {
        void SetValidationInterface(object Scope, PreferencesValidation pValidation);
        /// <summary>
        /// Get methods hand back their value through a ref object, which the caller passes in and
        /// the callee replaces.
        /// </summary>
        void GetElementValue(object Scope, string XPath, ref object pVal);
        void SetElementValue(object Scope, string XPath, object newVal);
        void GetEncryptedElementValue(object Scope, string XPath, ref object pVal);
        void SetEncryptedElementValue(object Scope, string XPath, object newVal);
        string GetElementXml(object Scope, string XPath);
        void SetElementXml(object Scope, string XPath, string newVal);
        void GetTransElementValue(string Translator, string XPath, ref object pVal);
        /// <summary>
        /// OnlyPerformValidation is an int flag, not a bool.
        /// </summary>
        void SetTransElementValue(string Translator, string XPath, object newVal, int OnlyPerformValidation);
        void GetEncryptedTransElementValue(string Translator, string XPath, ref object pVal);
        void SetEncryptedTransElementValue(string Translator, string XPath, object newVal);
        /// <summary>
        /// These three return an int and pass their text out through a ref string.
        /// </summary>
        int GetTransXml(int ProfileId, int ContractId, int AppId, string XPath, ref string pXml);
        int SetTransXml(int ProfileId, int ContractId, int AppId, string XPath, string Xml);
        int GetTransText(int ProfileId, int ContractId, int AppId, int ResId, ref string pText);
        /// <summary>
        /// Save and Revert work per scope, while SaveTrans and RevertTrans work per translator
        /// name.
        /// </summary>
        void Save(object Scope);
        void SaveTrans(string Translator);
        void Revert(object Scope);
        void RevertTrans(string Translator);
    }

    /// <summary>Validation callback the client hands to the preferences manager.</summary>
    public interface IRPreferencesValidation
    {
        /// <summary>
        /// Both checks return int, not bool.
        /// </summary>
        int IsValidValue(string xPath, object value);
        int IsValidXml(string xmlFragment);
    }

    /// <summary>
    /// This is the type SetValidationInterface accepts.
    /// </summary>
    public interface PreferencesValidation : IRPreferencesValidation { }

    public interface IRTranslators
    {
        int Count { get; }
        /// <summary>
        /// The indexer takes an int; its base is not fixed here.
        /// </summary>
        IRTranslator this[int Index] { get; }
    }

    public interface IRTranslator
    {
        int Id { get; }
        int Type { get; }
        int Attribute { get; }
        string Name { get; }
        string ShortName { get; }
        string DisplayName { get; }
        string Description { get; }
        /// <summary>
        /// Applications gives the translator's applications as an IRTransApps list with its own
        /// Count and int indexer.
        /// </summary>
        IRTransApps Applications { get; }
    }

    public interface IRTransApps
    {
        int Count { get; }
        IRTransApp this[int Index] { get; }
    }

    public interface IRTransApp
    {
        int Id { get; }
        int Type { get; }
        int Attribute { get; }
        string Name { get; }
        string DisplayName { get; }
    }

    /// <summary>A device connected to a device translator (GetConnectedDevicesFromTrans).</summary>
    public interface DeviceInfo
    {
        /// <summary>
        /// Both members are read-only strings.
        /// </summary>
        string DeviceID { get; }
        string DeviceType { get; }
    }

    /// <summary>
    /// The values are given explicitly, so NO is 0 and YES is 1.
    /// </summary>
    public enum YesNoType { NO = 0, YES = 1 }
    /// <summary>
    /// Each of these enums declares only one member, set explicitly to 0.
    /// </summary>
    public enum ContractType { ContractTypeManual = 0 }
    public enum IRProfilesConstants { proAddNormalProfile = 0 }
    /// <summary>
    /// PrefScope_Profiles takes no explicit value, so it follows PrefScope_General and is 2.
    /// </summary>
    public enum tagPrefScope { PrefScope_General = 1, PrefScope_Profiles }
    /// <summary>Module constants of the type library (tlbimp makes them const fields; callers pass them as int).</summary>
    public abstract class SaveSettingsExFlags { public const int SaveSettingsExFlags_Default = 0; }
    /// <summary>
    /// Being const fields, these values are fixed into each caller at compile time.
    /// </summary>
    public abstract class LogDestination { public const int LogDest_PropSheets = 0; }
    public enum ResourceType { rtErrorAndWarning = 0 }
}

namespace NorriRix
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // Members of present interfaces whose accessors the decompiled interop dropped (the DispId gaps).
    public partial interface IRContract3
    {
        /// <summary>
        /// These settable contract options are all plain ints, including ones that read as yes/no.
        /// </summary>
        int FilterOnAppId { get; set; }
        int SyncType { get; set; }
        int PhotoSync { get; set; }
        int ResolutionMethod { get; set; }
        int PreferredTransId { get; set; }
        int SourceAppIsMaster { get; set; }
        int DeleteRecordsApp1 { get; set; }
        int DeleteRecordsApp2 { get; set; }
        int RemindOnDeleteApp1 { get; set; }
        int RemindOnDeleteApp2 { get; set; }
        int ModifiedModifiedAction { get; set; }
        int ModifiedDeletedAction { get; set; }
        int DeletedModifiedAction { get; set; }
        /// <summary>
        /// IsValid has only a getter.
        /// </summary>
        int IsValid { get; }
    }

    public partial interface IRContracts
    {
        int Count { get; }
        /// <summary>
        /// The indexer returns the Contract coclass interface. Because GetEnumerator is declared
        /// here, foreach works over an IRContracts through C#'s pattern-based lookup, even though
        /// IEnumerable is not declared.
        /// </summary>
        Contract this[int Index] { get; }
        IEnumerator GetEnumerator();
    }

    public partial interface IRConflictInformation
    {
        int ContractId { get; }
        int Count { get; }
        /// <summary>
        /// A record id is chosen by application id and index together.
        /// </summary>
        string get_RecordId(int nAppId, int nIndex);
    }

    public partial interface IRFilter
    {
        /// <summary>
        /// All filter members are read-only.
        /// </summary>
        int Type { get; }
        string FieldId { get; }
        string Text { get; }
        int Contains { get; }
        int AndOrOperator { get; }
        int ComparisonOperator { get; }
        int BoolData { get; }
        /// <summary>
        /// NumericData is the only member typed double.
        /// </summary>
        double NumericData { get; }
        int FileSize { get; }
        int FileType { get; }
        int PastInstancesCount { get; }
        int FutureInstancesCount { get; }
        string CustomFilterName { get; }
    }

    public partial interface IRField
    {
        string Id { get; }
        string Name { get; }
        int Type { get; }
        int Flags { get; }
        /// <summary>
        /// DisplayOrder is the only field member with a setter.
        /// </summary>
        int DisplayOrder { get; set; }
    }

    public partial interface IRFields
    {
        int Count { get; }
        Field get_Item(int Index);
        /// <summary>
        /// An indexer's accessor is named get_Item by default, which would clash with the get_Item
        /// method above. Renaming the indexer to FieldAt gives it get_FieldAt, so both can exist.
        /// </summary>
        [IndexerName("FieldAt")]
        Field this[int Index] { get; }
    }

    public partial interface IRFilters2
    {
        int Count { get; }
        /// <summary>
        /// Returns Filter, the coclass interface over IRFilter.
        /// </summary>
        Filter this[int Index] { get; }
    }

    public partial interface IRStatusWndInfo
    {
        /// <summary>
        /// Each message string comes paired with an int id. The progress pair gives total and
        /// completed counts.
        /// </summary>
        int StatusWndState { get; }
        int StatusInfoMask { get; }
        int ProgressBarTotal { get; }
        int ProgressBarComplete { get; }
        string SyncPhaseStatusMsg { get; }
        int SyncPhaseStatusMsgID { get; }
        string EngineDetailStatusMsg { get; }
        int EngineDetailStatusMsgID { get; }
        string TransDetailStatusMsg { get; }
        int TransDetailStatusMsgID { get; }
        int TextLineCount { get; }
        /// <summary>
        /// Lines are read one index at a time, with the count taken from TextLineCount.
        /// </summary>
        string get_TextLineAt(int nIndex);
        /// <summary>
        /// Cancelled and StatusWindowHandle are the only writable members, both int.
        /// </summary>
        int Cancelled { get; set; }
        int StatusWindowHandle { get; set; }
    }

    public partial interface IRSyncEngine2
    {
        /// <summary>
        /// The two map file settings are strings that can be read and written.
        /// </summary>
        string DefMapConstantsFile { get; set; }
        string DefMapRulesFile { get; set; }
        FireMessageToUI FireMessageToUI { get; }
    }

    public partial interface IRProfiles2
    {
        /// <summary>
        /// ActiveProfile is an int that can be read and written.
        /// </summary>
        int ActiveProfile { get; set; }
    }

    public partial interface IRProfile4
    {
        /// <summary>
        /// DeviceType can be read and written on a profile.
        /// </summary>
        string DeviceType { get; set; }
    }

    public partial interface IRFinalStatusEx
    {
        int Count { get; }
        int ProfileId { get; }
        string ErrorDesc { get; }
        /// <summary>
        /// ContainsEarlyConflictInformation is an int, not a bool.
        /// </summary>
        int ContainsEarlyConflictInformation { get; }
    }

    // The coclasses implement the added members like their other ones: forwarded to the COM object.
    public partial class ContractClass
    {
        /// <summary>
        /// These are extern with InternalCall, so they have no C# body and the runtime supplies
        /// each call. As explicit interface implementations, they can be reached only through
        /// IRContract3.
        /// </summary>
        extern int IRContract3.FilterOnAppId { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.SyncType { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.PhotoSync { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.ResolutionMethod { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.PreferredTransId { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.SourceAppIsMaster { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.DeleteRecordsApp1 { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.DeleteRecordsApp2 { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.RemindOnDeleteApp1 { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.RemindOnDeleteApp2 { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.ModifiedModifiedAction { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.ModifiedDeletedAction { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.DeletedModifiedAction { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRContract3.IsValid { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    public partial class ContractsClass
    {
        /// <summary>
        /// These members can be reached only through IRContracts, not through ContractsClass
        /// directly.
        /// </summary>
        extern int IRContracts.Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern Contract IRContracts.this[int Index] { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// A method needs InternalCall on itself, where the properties put it on each accessor.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern IEnumerator IRContracts.GetEnumerator();
    }

    public partial class ConflictInformationClass
    {
        /// <summary>
        /// Same forwarding pattern, for the conflict members.
        /// </summary>
        extern int IRConflictInformation.ContractId { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRConflictInformation.Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern string IRConflictInformation.get_RecordId(int nAppId, int nIndex);
    }

    public partial class FilterClass
    {
        /// <summary>
        /// Every filter getter is forwarded, NumericData as a double.
        /// </summary>
        extern int IRFilter.Type { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRFilter.FieldId { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRFilter.Text { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.Contains { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.AndOrOperator { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.ComparisonOperator { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.BoolData { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern double IRFilter.NumericData { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.FileSize { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.FileType { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.PastInstancesCount { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFilter.FutureInstancesCount { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRFilter.CustomFilterName { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    public partial class FieldClass
    {
        /// <summary>
        /// DisplayOrder is the only field member given both accessors.
        /// </summary>
        extern string IRField.Id { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRField.Name { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRField.Type { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRField.Flags { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRField.DisplayOrder { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
    }

    public partial class FieldsClass
    {
        /// <summary>
        /// The get_Item method and the indexer are implemented separately, since FieldAt gives the
        /// indexer a different accessor name.
        /// </summary>
        extern int IRFields.Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern Field IRFields.get_Item(int Index);
        extern Field IRFields.this[int Index] { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    public partial class Filters2Class
    {
        /// <summary>
        /// Implements the filter count and indexer of IRFilters2.
        /// </summary>
        extern int IRFilters2.Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern Filter IRFilters2.this[int Index] { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    public partial class StatusWndClass
    {
        /// <summary>
        /// Each read-only status member gets a single forwarded getter.
        /// </summary>
        extern int IRStatusWndInfo.StatusWndState { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.StatusInfoMask { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.ProgressBarTotal { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.ProgressBarComplete { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRStatusWndInfo.SyncPhaseStatusMsg { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.SyncPhaseStatusMsgID { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRStatusWndInfo.EngineDetailStatusMsg { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.EngineDetailStatusMsgID { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRStatusWndInfo.TransDetailStatusMsg { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.TransDetailStatusMsgID { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRStatusWndInfo.TextLineCount { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern string IRStatusWndInfo.get_TextLineAt(int nIndex);
        /// <summary>
        /// Cancelled and StatusWindowHandle are forwarded in both directions.
        /// </summary>
        extern int IRStatusWndInfo.Cancelled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern int IRStatusWndInfo.StatusWindowHandle { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
    }

    public partial class SyncEngine2Class
    {
        /// <summary>
        /// Both map file properties forward a get and a set.
        /// </summary>
        extern string IRSyncEngine2.DefMapConstantsFile { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        extern string IRSyncEngine2.DefMapRulesFile { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
        /// <summary>
        /// FireMessageToUI forwards only a getter.
        /// </summary>
        extern FireMessageToUI IRSyncEngine2.FireMessageToUI { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    public partial class ProfilesClass
    {
        /// <summary>
        /// ProfilesClass implements the member added to IRProfiles2.
        /// </summary>
        extern int IRProfiles2.ActiveProfile { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
    }

    public partial class FinalStatusClass
    {
        /// <summary>
        /// The four final-status getters are forwarded the same way.
        /// </summary>
        extern int IRFinalStatusEx.Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFinalStatusEx.ProfileId { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern string IRFinalStatusEx.ErrorDesc { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        extern int IRFinalStatusEx.ContainsEarlyConflictInformation { [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}

namespace NorriRix
{
    /// <summary>
    /// Engine field flags (IRField.Flags). FILTERABLE is the bit translators report as
    /// FieldFlags.Filterable (0x40000000); the engine header's numbers of the other three are not
    /// in the tree, so they take free high bits.
    /// </summary>
    [System.Flags]
    public enum FieldFlags
    {
        /// <summary>
        /// Each member is a single distinct bit: bits 30, 26, 25 and 24. They combine with |, so a
        /// filterable key field is 0x44000000, and each is tested with &amp;.
        /// </summary>
        APPFLAG_FILTERABLE = 0x40000000,
        APPFLAG_KEYFIELD = 0x04000000,
        APPFLAG_INLINECALC = 0x02000000,
        APPFLAG_ISPICTURE = 0x01000000,
    }
}
