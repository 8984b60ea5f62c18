// Stand-in for the PIM programs behind the PC sync engine's translators - Outlook, Lotus Notes,
// GroupWise, Google and Windows Calendar: each host translator holds its program's data (folders,
// servers and databases, address books, calendars, the account) and answers the engine's
// configuration calls from it.
namespace PCSyncEngine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Xml;

    public partial class Engine
    {
        /// <summary>Called by the constructor after the desktop PIM and the handheld are added.</summary>
        partial void AddHostTranslators();

        partial void AddHostTranslators()
        {
            TranslatorList.Add(new OutlookHost(3));
            TranslatorList.Add(new NotesHost(4));
            TranslatorList.Add(new GroupWiseHost(5));
            TranslatorList.Add(new GoogleHost(6));
            TranslatorList.Add(new WindowsCalendarHost(7));
        }

        /// <summary>Runs a configuration call on the host translator of the application.</summary>
        internal T OnHost<T>(int profileId, int contractId, int appId, Func<HostTranslator, ConfigRequest, T> call)
        {
            int appType;
            HostTranslator host = TranslatorOfApp(appId, out appType) as HostTranslator;
            if (host == null)
                throw new ConfigException("The translator of application " + appId + " has no configuration");
            ProfileObject profile = User.ProfileList.List.Find(p => p.Id == profileId);
            ContractObject contract = profile == null ? null : profile.ContractList.List.Find(c => c.Id == contractId);
            return call(host, new ConfigRequest { ProfileId = profileId, ContractId = contractId, AppType = appType, Contract = contract });
        }
    }

    public partial class SyncEngineObject
    {
        public void GetGeneralConfigInfo(string bsConfigGroupSelector, ref string pConfigString, int lTranslatorType)
        {
            HostTranslator host = (HostTranslator)_engine.TranslatorList.Find(t => t is HostTranslator && t.Type == lTranslatorType);
            if (host == null)
                throw new COMException("No translator of type " + lTranslatorType);
            pConfigString = host.GetGeneralConfig(bsConfigGroupSelector);
        }

        public void GetConfigInfo(int lAppId, int lContractId, int lProfileId, string bsConfigGroupSelector, ref string pConfigString, ref int plErrorId, ref string pbsErrorString)
        {
            string config = pConfigString;
            Answer(() => config = _engine.OnHost(lProfileId, lContractId, lAppId, (h, r) => h.GetConfig(r, bsConfigGroupSelector, config)), ref plErrorId, ref pbsErrorString);
            pConfigString = config;
        }

        public void ValidateConfigInfo(int lAppId, int lContractId, int lProfileId, string bsConfigGroupSelector, ref string pConfigString, ref int plErrorId, ref string pbsErrorString)
        {
            string config = pConfigString;
            Answer(() => _engine.OnHost(lProfileId, lContractId, lAppId, (h, r) => h.Validate(r, bsConfigGroupSelector, XmlOf(config))), ref plErrorId, ref pbsErrorString);
        }

        public void SaveValidatedConfigInfo(int lAppId, int lContractId, int lProfileId, string bsConfigGroupSelector, ref int plErrorId, ref string pbsErrorString)
        {
            Answer(() => _engine.OnHost(lProfileId, lContractId, lAppId, (h, r) => h.SaveValidated(r, bsConfigGroupSelector)), ref plErrorId, ref pbsErrorString);
        }

        public void GetStringValueFromTranslator(int lAppId, int lContractId, int lProfileId, int lTransStrId, ref string pVal, ref int plErrorId)
        {
            pVal = GetStringFromResource(lTransStrId);
        }

        private static void Answer(Func<object> call, ref int errorId, ref string errorString)
        {
            try
            {
                call();
            }
            catch (ConfigException e)
            {
                errorId = e.Code;
                errorString = e.Message;
            }
        }

        internal static XmlDocument XmlOf(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }
    }

    public partial class Preferences
    {
        public int GetTransXml(int ProfileId, int ContractId, int AppId, string XPath, ref string pXml)
        {
            string input = pXml;
            string xml = Engine.Current.OnHost(ProfileId, ContractId, AppId, (h, r) => h.GetXml(r, XPath, input));
            if (xml == null)
                return 0;
            pXml = xml;
            return 1;
        }

        public int GetTransText(int ProfileId, int ContractId, int AppId, int ResId, ref string pText)
        {
            string text = Engine.Current.OnHost(ProfileId, ContractId, AppId, (h, r) => h.GetText(r, ResId));
            if (text == null)
                return 0;
            pText = text;
            return 1;
        }

        /// <summary>A translator preference as the Sync API stores it (empty when not set).</summary>
        internal string Text(string translator, string xpath)
        {
            object value;
            return Values.TryGetValue(translator + ":" + xpath, out value) && value != null ? value.ToString() : "";
        }
    }

    /// <summary>A configuration the host refuses: the engine hands back the code and text.</summary>
    public class ConfigException : Exception
    {
        /// <summary>The code of a refused configuration value.</summary>
        public const int Refused = 20001;
        /// <summary>The code the Sync API's settings layers read as wrong credentials.</summary>
        public const int InvalidCredentials = 20042;

        public ConfigException(string message) : this(Refused, message) { }
        public ConfigException(int code, string message) : base(message) { Code = code; }
        public int Code { get; private set; }
    }

    /// <summary>The profile, contract and application type a configuration call is about.</summary>
    public class ConfigRequest
    {
        public int ProfileId;
        public int ContractId;
        public int AppType;
        public ContractObject Contract;

        /// <summary>The XPath of a contract preference ("/Preferences3/Contract8/URL").</summary>
        public string ContractXpath(string element) { return "/Preferences" + ProfileId + "/Contract" + ContractId + "/" + element; }
        public string ProfileXpath(string element) { return "/Preferences" + ProfileId + "/" + element; }
    }

    /// <summary>A translator whose program answers configuration calls; each call it does not know is refused.</summary>
    public abstract class HostTranslator : TranslatorObject
    {
        /// <summary>The account (user name and password) the program accepts.</summary>
        public string UserId = "";
        public string Password = "";

        protected HostTranslator(int id, int type, string name, string displayName) : base(id, type, name, displayName) { }

        internal virtual string GetGeneralConfig(string selector) { throw new COMException("Unknown selector " + selector); }
        internal virtual string GetConfig(ConfigRequest r, string selector, string input) { throw new ConfigException("Unknown selector " + selector); }
        internal virtual string GetXml(ConfigRequest r, string selector, string input) { return null; }
        internal virtual string GetText(ConfigRequest r, int id) { return null; }
        internal virtual object SaveValidated(ConfigRequest r, string selector) { throw new ConfigException("Unknown selector " + selector); }

        internal virtual object Validate(ConfigRequest r, string selector, XmlDocument config)
        {
            if (selector != "Credentials")
                throw new ConfigException("Unknown selector " + selector);
            if (!CredentialsMatch(Value(config, "/Credentials/Username"), Value(config, "/Credentials/Password")))
                throw new ConfigException(ConfigException.InvalidCredentials, "Invalid Credentials");
            return null;
        }

        protected virtual bool CredentialsMatch(string userId, string password)
        {
            return userId == UserId && password == Password;
        }

        protected string Pref(string xpath) { return Engine.Prefs.Text(Name, xpath); }

        protected static string Value(XmlNode node, string xpath)
        {
            XmlNode value = node.SelectSingleNode(xpath);
            return value == null ? "" : value.InnerText;
        }

        protected static string Element(string name, string value) { return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">"; }
    }

    /// <summary>An Outlook folder of the one message store; Access: 0 none, 1 read, 2 write, 3 read/write.</summary>
    public class OutlookFolder
    {
        public string Id, ParentId, Name, ContainerClass;
        public int Access = 3;
    }

    /// <summary>Outlook (translator 302): MAPI profiles and the mailbox folder tree; each contract syncs a primary folder plus additional ones of its type.</summary>
    public class OutlookHost : HostTranslator
    {
        private const string Store = "S1";
        public readonly List<string> Profiles = new List<string> { "Outlook", "Work" };
        public string DefaultProfile = "Outlook";
        public readonly List<OutlookFolder> Folders = new List<OutlookFolder>();
        // Per contract: { primary folder id, "True"/"False" subfolders, additional folder ids... }
        private readonly Dictionary<int, List<string>> _selection = new Dictionary<int, List<string>>();
        private readonly Dictionary<int, List<string>> _validated = new Dictionary<int, List<string>>();

        internal OutlookHost(int id) : base(id, 302, "MSOL", "Microsoft Outlook")
        {
            Folders.Add(new OutlookFolder { Id = "R", Name = "Mailbox", ContainerClass = "" });
            Folders.Add(new OutlookFolder { Id = "C1", ParentId = "R", Name = "Contacts", ContainerClass = "IPF.Contact" });
            Folders.Add(new OutlookFolder { Id = "A1", ParentId = "R", Name = "Calendar", ContainerClass = "IPF.Appointment" });
            Folders.Add(new OutlookFolder { Id = "T1", ParentId = "R", Name = "Tasks", ContainerClass = "IPF.Task" });
            Folders.Add(new OutlookFolder { Id = "I1", ParentId = "R", Name = "Inbox", ContainerClass = "IPF.Note" });
            Folders.Add(new OutlookFolder { Id = "A2", ParentId = "A1", Name = "Team Calendar", ContainerClass = "IPF.Appointment", Access = 1 });
        }

        internal override string GetGeneralConfig(string selector)
        {
            if (selector == "DefaultOutlookProfile")
                return DefaultProfile;
            if (selector != "ProfileList")
                return base.GetGeneralConfig(selector);
            StringBuilder xml = new StringBuilder("<ProfileList><AvailableProfiles>");
            foreach (string profile in Profiles)
                xml.Append(Element("ProfileName", profile));
            return xml.Append("</AvailableProfiles></ProfileList>").ToString();
        }

        internal override string GetConfig(ConfigRequest r, string selector, string input)
        {
            if (selector == "SelectedOLProfile")
            {
                string profile = r.Contract.Trans1Id == Id ? r.Contract.SrcSubSelection : r.Contract.DstSubSelection;
                return string.IsNullOrEmpty(profile) ? DefaultProfile : profile;
            }
            if (selector != "")
                return base.GetConfig(r, selector, input);
            string parent = FolderId(Value(SyncEngineObject.XmlOf(input), "/Parameters/FolderId"));
            StringBuilder xml = new StringBuilder("<FolderList>");
            if (parent == "")
            {
                List<string> selection = Selection(r);
                xml.Append(FolderXml("SelectedFolder", Find(selection[0]), selection[1] == "True"));
                xml.Append(FolderXml("DefaultFolder", DefaultFolder(r), false));
                for (int i = 2; i < selection.Count; i++)
                    xml.Append(FolderXml("AdditionalSyncFolder", Find(selection[i]), false));
            }
            foreach (OutlookFolder folder in Folders.FindAll(f => (f.ParentId ?? "") == parent))
                xml.Append(FolderXml("Folder", folder, false));
            return xml.Append("</FolderList>").ToString();
        }

        internal override object Validate(ConfigRequest r, string selector, XmlDocument config)
        {
            if (selector != "ValidateFolder")
                return base.Validate(r, selector, config);
            List<string> selection = new List<string> { FolderId(Value(config, "/Parameters/FolderId")), Value(config, "/Parameters/SubFolders") };
            foreach (XmlNode additional in config.SelectNodes("/Parameters/SyncFolders/FolderId"))
                selection.Add(FolderId(additional.InnerText));
            for (int i = 0; i < selection.Count; i += i == 0 ? 2 : 1)
            {
                OutlookFolder folder = Find(selection[i]);
                if (folder == null || folder.ContainerClass != ContainerClass(r.AppType) || folder.Access == 0)
                    throw new ConfigException("The folder " + (folder == null ? selection[i] : folder.Name) + " cannot be synchronized");
            }
            _validated[r.ContractId] = selection;
            return null;
        }

        internal override object SaveValidated(ConfigRequest r, string selector)
        {
            if (selector == "ResetOLAccess")
                return _selection.Remove(r.ContractId);
            if (selector != "" || !_validated.ContainsKey(r.ContractId))
                return base.SaveValidated(r, selector);
            _selection[r.ContractId] = _validated[r.ContractId];
            return _validated.Remove(r.ContractId);
        }

        private List<string> Selection(ConfigRequest r)
        {
            List<string> selection;
            return _selection.TryGetValue(r.ContractId, out selection) ? selection : new List<string> { DefaultFolder(r).Id, "False" };
        }

        private OutlookFolder DefaultFolder(ConfigRequest r)
        {
            return Folders.Find(f => f.ParentId == "R" && f.ContainerClass == ContainerClass(r.AppType));
        }

        private static string ContainerClass(int appType)
        {
            return appType == 1 ? "IPF.Contact" : appType == 2 ? "IPF.Appointment" : appType == 3 ? "IPF.Task" : "IPF.Note";
        }

        /// <summary>The folder id of a "StoreID,FolderID" reference.</summary>
        private static string FolderId(string reference) { return reference.Substring(reference.IndexOf(',') + 1); }

        private OutlookFolder Find(string id) { return Folders.Find(f => f.Id == id); }

        private string FolderXml(string element, OutlookFolder folder, bool includeSubfolders)
        {
            List<string> ancestors = new List<string>();
            string path = "\\";
            for (OutlookFolder parent = Find(folder.ParentId ?? ""); parent != null; parent = Find(parent.ParentId ?? ""))
            {
                ancestors.Insert(0, Store + "," + parent.Id);
                path = "\\" + parent.Name + path;
            }
            return "<" + element + ">" + Element("StoreID", Store) + Element("FolderID", folder.Id) + Element("ParentID", folder.ParentId ?? "")
                + Element("DisplayName", folder.Name) + Element("FolderType", "1") + Element("ContainerClass", folder.ContainerClass)
                + Element("Path", path) + Element("Permissions", "0") + Element("Access", folder.Access.ToString())
                + Element("Ancestors", string.Join("|", ancestors.ToArray())) + Element("IsRootFolder", (folder.ParentId == null).ToString())
                + Element("HasChildFolders", Folders.Exists(f => f.ParentId == folder.Id).ToString())
                + Element("IncludeSubfolders", includeSubfolders.ToString()) + "</" + element + ">";
        }
    }

    /// <summary>Lotus Notes (translator 201): the Notes ID password and the databases on the local machine and on Domino servers.</summary>
    public class NotesHost : HostTranslator
    {
        private const string Local = "Local";
        /// <summary>Databases by server ("Local" is this machine): file name to title.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Servers = new Dictionary<string, Dictionary<string, string>>();
        // Per contract: { server, file name, title }.
        private readonly Dictionary<int, string[]> _database = new Dictionary<int, string[]>();
        private readonly Dictionary<int, string[]> _validated = new Dictionary<int, string[]>();

        internal NotesHost(int id) : base(id, 201, "LtNts4", "Lotus Notes")
        {
            Password = "notes";
            Servers[Local] = new Dictionary<string, string> { { @"mail\user.nsf", "User Mail" }, { "names.nsf", "Personal Address Book" }, { "R&D.nsf", "R&D Projects" } };
            Servers["Mail01/Acme"] = new Dictionary<string, string> { { @"mail\jdoe.nsf", "John Doe" } };
        }

        /// <summary>Notes asks the ID file's password only; the user name is the ID's.</summary>
        protected override bool CredentialsMatch(string userId, string password) { return password == Password; }

        internal override string GetXml(ConfigRequest r, string selector, string input)
        {
            StringBuilder xml = new StringBuilder();
            if (selector == "AvailableServers")
            {
                foreach (string server in Servers.Keys)
                    xml.Append(Element("Server", server));
                return "<ServerList><ServersAvailable>" + xml + "</ServersAvailable></ServerList>";
            }
            Dictionary<string, string> databases;
            if (selector != "Databases" || !Servers.TryGetValue(input, out databases))
                return null;
            foreach (KeyValuePair<string, string> database in databases)
                xml.Append("<Database>" + Element("Name", database.Value) + Element("Path", database.Key) + "</Database>");
            return "<DatabaseList>" + xml + "</DatabaseList>";
        }

        internal override string GetText(ConfigRequest r, int id)
        {
            string[] database;
            _database.TryGetValue(r.ContractId, out database);
            switch (id)
            {
                case 1: case 2: case 3: return database == null ? "" : database[id - 1];
                case 4: return @"C:\Notes\Data";
                case 5: return "Notes Databases (*.nsf)|*.nsf";
                case 16385: return "Lotus Notes " + Apps.Find(a => a.Type == r.AppType).Name;
                default: return null;
            }
        }

        internal override object Validate(ConfigRequest r, string selector, XmlDocument config)
        {
            if (selector != "Database")
                return base.Validate(r, selector, config);
            string server = Value(config, "/Config/Database/ServerName"), file = Value(config, "/Config/Database/DbFilename");
            Dictionary<string, string> databases;
            if (!Servers.TryGetValue(server, out databases) || !databases.ContainsKey(file))
                throw new ConfigException("The database " + file + " was not found on " + server);
            _validated[r.ContractId] = new[] { server, file, databases[file] };
            return null;
        }

        internal override object SaveValidated(ConfigRequest r, string selector)
        {
            if (selector != "Database" || !_validated.ContainsKey(r.ContractId))
                return base.SaveValidated(r, selector);
            _database[r.ContractId] = _validated[r.ContractId];
            return _validated.Remove(r.ContractId);
        }
    }

    /// <summary>GroupWise (translator 221): the account and its address books, one of them synchronized.</summary>
    public class GroupWiseHost : HostTranslator
    {
        public readonly List<string> AddressBooks = new List<string> { "Novell GroupWise Address Book", "Frequent Contacts" };
        private string _selected = "";

        internal GroupWiseHost(int id) : base(id, 221, "GrpWse", "Novell GroupWise")
        {
            UserId = "jdoe";
            Password = "gw";
        }

        internal override string GetConfig(ConfigRequest r, string selector, string input)
        {
            if (selector != "DataSources")
                return base.GetConfig(r, selector, input);
            StringBuilder xml = new StringBuilder("<FolderList><SelectedFolder>" + Element("FolderName", _selected) + "</SelectedFolder><AvailableFolders>");
            foreach (string book in AddressBooks)
                xml.Append(Element("FolderName", book));
            return xml.Append("</AvailableFolders></FolderList>").ToString();
        }

        /// <summary>The selector names the address book to synchronize; an empty one keeps the choice.</summary>
        internal override object SaveValidated(ConfigRequest r, string selector)
        {
            if (selector != "" && !AddressBooks.Contains(selector))
                throw new ConfigException("No address book " + selector);
            return _selected = selector == "" ? _selected : selector;
        }
    }

    /// <summary>Google (translator 231): the account and its calendars (display name to feed URL).</summary>
    public class GoogleHost : HostTranslator
    {
        public readonly Dictionary<string, string> Calendars = new Dictionary<string, string>
        {
            { "Calendar", "https://www.google.com/calendar/feeds/default/private/full" },
        };

        internal GoogleHost(int id) : base(id, 231, "Google", "Google")
        {
            UserId = "user@example.com";
            Password = "g00gle";
        }

        internal override string GetXml(ConfigRequest r, string selector, string input)
        {
            if (selector != "Datasource")
                return null;
            StringBuilder xml = new StringBuilder("<Datasources>");
            foreach (KeyValuePair<string, string> calendar in Calendars)
                xml.Append("<Datasource>" + Element("DisplayName", calendar.Key) + Element("URL", calendar.Value) + "</Datasource>");
            return xml.Append("</Datasources>").ToString();
        }

        /// <summary>Saving checks the contract's chosen calendar (none chosen: the default one).</summary>
        internal override object SaveValidated(ConfigRequest r, string selector)
        {
            string url = Pref(r.ContractXpath("URL"));
            if (selector != "" || (url != "" && !Calendars.ContainsValue(url)))
                throw new ConfigException("No calendar " + url);
            return url;
        }
    }

    /// <summary>Windows Calendar (translator 441): the profile's calendar file, which must exist.</summary>
    public class WindowsCalendarHost : HostTranslator
    {
        internal WindowsCalendarHost(int id) : base(id, 441, "WinVista", "Windows Calendar") { }

        internal override object SaveValidated(ConfigRequest r, string selector)
        {
            string path = Pref(r.ProfileXpath("CalFilename"));
            if (selector != "" || !(File.Exists(path) || Directory.Exists(path)))
                throw new ConfigException("The calendar file " + path + " was not found");
            return path;
        }
    }
}
