/*
 * Describes an update feed as nested structs: each _UpdateInfo carries a list of _FileInfo
 * entries, and each of those carries a list of _ExecuteAttr entries tagged with an _UpdateType.
 * The parser holds one managed Log delegate and one native DebugLogClient pointer, and the
 * constructor sets both to null. Dispose releases the native client through Module1.delete.
 * Warning 1591, for missing XML comments, is silenced across the file and restored at its end.
 */
#pragma warning disable 1591

namespace CalneVio.AutoUpdate
{
    using msclr.interop;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public delegate void Log(string logLine);

    public partial class UpgradeXMLParser : IDisposable
    {
        public struct _ExecuteAttr
        {
            public string Params;
            public string Path;
            public bool Install;
            public UpgradeXMLParser._UpdateType UpdateType;
        }

        public struct _FileInfo
        {
            public string RemotePath;
            public string LocalName;
            public string Folder;
            public bool Downloaded;
            /// <summary>
            /// Struct fields start as null, so this list has to be created before any item can be
            /// added.
            /// </summary>
            public List<UpgradeXMLParser._ExecuteAttr> _ListExeAttr;
        }

        public struct _UpdateInfo
        {
            public string Name;
            public string Version;
            public string Bundle;
            public string Description;
            public string FormattedDescription;
            public string Billboard;
            public string Date;
            public string Size;
            public string GUID;
            public string ReleaseNotesUrl;
            public bool Downloaded;
            public bool Installed;
            public bool Skipped;
            public bool LanguageMatched;
            public List<UpgradeXMLParser._FileInfo> _ListInfo;
        }

        public enum _UpdateType
        {
            UPDATE_MSI,
            UPDATE_MSP,
            UPDATE_EXE,
            /// <summary>
            /// These aliases share values with earlier members: Msi equals UPDATE_MSI (0) and
            /// Process equals UPDATE_EXE (2), so the type holds only three distinct values.
            /// </summary>
            Msi = UPDATE_MSI,
            Process = UPDATE_EXE
        }

        public Log _log;
        private unsafe DebugLogClient* _logClient;

        public event Log LogLineAvailable
        {
            add
            {
                this._log = value;
            }
            remove
            {
                this._log = null;
            }
        }

        public unsafe UpgradeXMLParser()
        {
            this._logClient = null;
            this._log = null;
        }

        private unsafe void DeleteLogClient()
        {
            if (this._logClient != null)
            {
                // The pointer is set to null right after deletion, so a second Dispose skips this
                // block instead of deleting again.
                Module1.delete((void*)this._logClient);
                this._logClient = null;
            }
        }

        private unsafe string StlWStringToManagedString(ushort* input)
        {
            using (marshal_context context = new marshal_context())
            {
                return context.ConvertToManaged(input);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the explicit Dispose path frees the native log client; a call with false leaves
            // it in place.
            if (disposing)
            {
                this.DeleteLogClient();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
