// Stand-in for Microsoft.WindowsAPICodePack.Shell (not served on NuGet): the Windows 7 shell library names that
// Torrora.Common.Filesystem WindowsLibraries and Torrora.Application.Utilities ShellLibraryHelper call. A library is the list of folder locations kept in the
// user's "<name>.library-ms" file (XML, <simpleLocation><url>) under %APPDATA%\Microsoft\Windows\Libraries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public abstract class ShellObject : IDisposable
    {
        public string ParsingName { get; protected set; }

        /// <summary>
        /// Dispose does nothing here, unlike the Code Pack's ShellObject, which releases the native
        /// shell item it wraps.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ShellFolder : ShellObject
    {
    }

    /// <summary>A folder that is a real file system path.</summary>
    public class ShellFileSystemFolder : ShellFolder
    {
        public ShellFileSystemFolder(string path)
        {
            ParsingName = path;
        }
    }

    public sealed class ShellLibrary : ShellFolder, IEnumerable<ShellFileSystemFolder>
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2009/library";
        private readonly List<string> _folders = new List<string>();
        private readonly bool _isReadOnly;

        /// <summary>Creates (or overwrites) an empty library of this name.</summary>
        public ShellLibrary(string libraryName, bool overwrite)
        {
            ParsingName = LibraryFile(libraryName);
            // Without overwrite, an existing library file is kept and no error is raised, unlike
            // the Code Pack, which fails when the library already exists.
            if (overwrite || !File.Exists(ParsingName))
            {
                Save();
            }
        }

        private ShellLibrary(string file, IEnumerable<string> folders, bool isReadOnly)
        {
            ParsingName = file;
            _folders.AddRange(folders);
            _isReadOnly = isReadOnly;
        }

        /// <summary>Libraries exist from Windows 7 (NT 6.1) on.</summary>
        public static bool IsPlatformSupported
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);
            }
        }

        public static ShellLibrary Load(string libraryName, bool isReadOnly)
        {
            string file = LibraryFile(libraryName);
            IEnumerable<string> urls = XDocument.Load(file).Descendants(Ns + "simpleLocation").Select(l => (string)l.Element(Ns + "url"));
            return new ShellLibrary(file, urls, isReadOnly);
        }

        public bool Contains(string folderPath)
        {
            return _folders.Any(f => string.Equals(f.TrimEnd('\\', '/'), folderPath.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase));
        }

        public void Add(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException(folderPath);
            }
            _folders.Add(folderPath);
            Save();
        }

        public void Remove(string folderPath)
        {
            _folders.RemoveAll(f => string.Equals(f, folderPath, StringComparison.OrdinalIgnoreCase));
            Save();
        }

        public IEnumerator<ShellFileSystemFolder> GetEnumerator()
        {
            return _folders.Select(f => new ShellFileSystemFolder(f)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal static string LibraryFile(string libraryName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Libraries");
            return Path.Combine(folder, libraryName + ".library-ms");
        }

        private void Save()
        {
            if (_isReadOnly)
            {
                throw new InvalidOperationException("The library was loaded read-only.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ParsingName));
            new XDocument(new XElement(Ns + "libraryDescription",
                new XElement(Ns + "searchConnectorDescriptionList",
                    _folders.Select(f => new XElement(Ns + "searchConnectorDescription",
                        new XElement(Ns + "simpleLocation", new XElement(Ns + "url", f))))))).Save(ParsingName);
        }
    }

    /// <summary>The user's standard libraries; null where the library cannot be loaded.</summary>
    public static class KnownFolders
    {
        public static ShellObject MusicLibrary { get { return TryLoad("Music"); } }
        public static ShellObject PicturesLibrary { get { return TryLoad("Pictures"); } }
        public static ShellObject VideosLibrary { get { return TryLoad("Videos"); } }
        public static ShellObject DocumentsLibrary { get { return TryLoad("Documents"); } }

        private static ShellObject TryLoad(string name)
        {
            return File.Exists(ShellLibrary.LibraryFile(name)) ? ShellLibrary.Load(name, true) : null;
        }
    }
}
