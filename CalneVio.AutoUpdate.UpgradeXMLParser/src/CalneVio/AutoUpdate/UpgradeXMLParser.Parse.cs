namespace CalneVio.AutoUpdate
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// ParseUpgradeXML was native code and is lost. This managed parser reads the Update.xml that
    /// AutoUpdateModel downloads: Update elements (child elements named after _UpdateInfo's
    /// fields, one Language element per LCID it supports), their File elements (RemotePath,
    /// LocalName, Folder) and each file's Execute elements (attributes Type MSI/MSP/EXE, Install,
    /// Path, Params).
    /// </summary>
    public partial class UpgradeXMLParser
    {
        /// <summary>
        /// Adds the entries whose Version is newer than the installed version. LanguageMatched
        /// tells whether an entry lists the language (an LCID such as "1033"); when one does,
        /// entries for other languages are left out, so the caller's first entry is one for its
        /// language. Returns true when an entry was added; an unreadable file is logged and gives
        /// false. Every caller passes true for the last argument, whose meaning was in the lost
        /// native half; it is not read.
        /// </summary>
        public bool ParseUpgradeXML(string path, List<_UpdateInfo> updates, string version, string language, bool option)
        {
            var found = new List<_UpdateInfo>();
            try
            {
                var document = new XmlDocument();
                document.Load(path);
                var installed = new Version(version);
                foreach (XmlElement update in document.DocumentElement.SelectNodes("Update"))
                {
                    var info = new _UpdateInfo
                    {
                        Name = Text(update, "Name"), Version = Text(update, "Version"), Bundle = Text(update, "Bundle"),
                        Description = Text(update, "Description"), FormattedDescription = Text(update, "FormattedDescription"),
                        Billboard = Text(update, "Billboard"), Date = Text(update, "Date"), Size = Text(update, "Size"),
                        GUID = Text(update, "GUID"), ReleaseNotesUrl = Text(update, "ReleaseNotesUrl"),
                        _ListInfo = new List<_FileInfo>()
                    };
                    if (new Version(info.Version) <= installed)
                        continue;
                    foreach (XmlElement lcid in update.SelectNodes("Language"))
                        info.LanguageMatched |= lcid.InnerText == language;
                    foreach (XmlElement file in update.SelectNodes("File"))
                    {
                        var fileInfo = new _FileInfo
                        {
                            RemotePath = Text(file, "RemotePath"), LocalName = Text(file, "LocalName"),
                            Folder = Text(file, "Folder"), _ListExeAttr = new List<_ExecuteAttr>()
                        };
                        foreach (XmlElement execute in file.SelectNodes("Execute"))
                        {
                            string install = execute.GetAttribute("Install");
                            fileInfo._ListExeAttr.Add(new _ExecuteAttr
                            {
                                UpdateType = (_UpdateType)Enum.Parse(typeof(_UpdateType), "UPDATE_" + execute.GetAttribute("Type"), true),
                                Install = install.Length > 0 && XmlConvert.ToBoolean(install),
                                Path = execute.GetAttribute("Path"), Params = execute.GetAttribute("Params")
                            });
                        }
                        info._ListInfo.Add(fileInfo);
                    }
                    found.Add(info);
                }
            }
            catch (Exception e)
            {
                if (_log != null)
                    _log("Cannot parse update XML " + path + ": " + e.Message);
                return false;
            }

            if (found.Exists(u => u.LanguageMatched))
                found.RemoveAll(u => !u.LanguageMatched);
            updates.AddRange(found);
            return found.Count > 0;
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlElement child = parent[name];
            return child == null ? null : child.InnerText;
        }
    }
}
