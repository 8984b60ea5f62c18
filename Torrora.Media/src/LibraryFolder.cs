/*
 * Wraps a folder path as a library folder that carries its list id, a folder id hashed from its
 * lower-cased path plus that list id, an optional parent folder and a display name. The public
 * constructors all funnel through the four-argument one, which rebuilds the base path from the
 * given path's string, so the root-list constructor must set its flags after that chain returns.
 * Name resolves lazily and caches its first non-empty result.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Common;

namespace Torrora.Media
{
    public class LibraryFolder : FolderPath, ILibraryFolder
    {
        /// <summary>
        /// Protected so a subclass can mark itself a root list after the base constructor chain has
        /// cleared it.
        /// </summary>
        protected bool _isRootListFolder;
        private readonly bool _includeSubfolders;
        private readonly IntegerLibraryFolderId _id;
        private readonly ILibraryFolder _parentLibraryFolder;
        private readonly bool _isShared;
        private string _friendlyName;

        /// <summary>
        /// Constructs a LibraryFolder.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="includeSubfolders"></param>
        public LibraryFolder(IFolderPath folderPath, bool includeSubfolders)
            : this(folderPath, includeSubfolders, true)
        {
        }

        /// <summary>
        /// Constructs a LibraryFolder.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="includeSubfolders"></param>
        /// <param name="isShared"></param>
        public LibraryFolder(IFolderPath folderPath, bool includeSubfolders, bool isShared)
            : this(folderPath, includeSubfolders, null, 
            IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder(folderPath))
        {
            // Runs after the four-argument constructor body, which set _isRootListFolder false, so
            // this overrides it; the other public constructors leave _isShared false.
            _isShared = isShared;
            _isRootListFolder = true;
        }

        /// <summary>
        /// Constructs the folder of a child list under parentFolder (the documents list, Torrora.Media.Source): the list id is
        /// hashed from the folder's own path, as a root list's is.
        /// </summary>
        public LibraryFolder(IFolderPath folderPath, bool includeSubfolders, ILibraryFolder parentFolder)
            : this(folderPath, includeSubfolders, parentFolder, IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder(folderPath))
        {
        }

        /// <summary>
        /// Constructs a LibraryFolder.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="includeSubfolders"></param>
        /// <param name="parentFolder"></param>
        /// <param name="listId"></param>
        public LibraryFolder(IFolderPath folderPath, bool includeSubfolders,
            ILibraryFolder parentFolder, IntegerFsdsListId listId)
            : this (folderPath.OriginalPath, includeSubfolders)
        {
            _isRootListFolder = false;
            _parentLibraryFolder = parentFolder;
            // For a root list this is the list hashed from the folder's own path, not a parent's
            // list.
            ParentListId = listId;

            // Adds the list id to the path hash, so one folder under two lists gets two ids; e.g.
            // a path hash of -1 with list id 4294967295 gives 4294967294.
            _id = IntegerLibraryFolderId.GetLibraryFolderIdFromFolder(folderPath, listId);
            // Seeds the cached name; if FolderName is null or empty, Name computes a replacement
            // on first read.
            _friendlyName = folderPath.FolderName;
        }

        /// <summary>
        /// Constructs a LibraryFolder.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="includeSubfolders"></param>
        private LibraryFolder(string path, bool includeSubfolders)
            : base(path)
        {
            _includeSubfolders = includeSubfolders;
        }

        #region ILibraryFolder Members

        public IntegerMediaId ParentListId
        {
            get;
            private set;
        }

        public bool IncludeSubfolders
        {
            get { return _includeSubfolders; }
        }

        public bool IsRootListFolder
        {
            get { return _isRootListFolder; }
        }

        public IntegerLibraryFolderId Id
        {
            get { return _id; }
        }

        IMediaRef IMediaItem.Id
        {
            get { return _id; }
        }

        public ILibraryFolder ParentLibraryFolder
        {
            get { return _parentLibraryFolder; }
        }

        public ILocation Location
        {
            // The folder's own location (FsdsList gives it for folder lists).
            get { return new FolderLocation(this); }
        }

        public IFolderPath GetTopLevelFolder()
        {
            ILibraryFolder lib = this;
            // Walks parent links until one has no parent; a folder without a parent returns
            // itself.
            while (lib.ParentLibraryFolder != null)
            {
                lib = lib.ParentLibraryFolder;
            }
            return lib;
        }

        #endregion

        #region ILibraryFolderBase Members

        public bool IsMissing
        {
            // A library folder is missing while its path does not exist.
            get { return !Exists; }
        }

        public bool IsShared
        {
            get { return _isShared; }
        }

        public bool IsVirtual
        {
            get;
            // Only subclasses set this; LibraryFolderVirtual sets it true.
            protected set;
        }

        public string Name
        {
            get
            {
                // Only a null or empty cache is recomputed, and whatever non-empty value is
                // produced is kept for later reads, including the raw path from an unready drive.
                if (string.IsNullOrEmpty(_friendlyName))
                {
                    if (IsRoot)
                    {
                        _friendlyName = GenerateRootFolderName();
                    }
                    else
                    {
                        _friendlyName = FolderName;
                    }
                }
                return _friendlyName;
            }
        }

        private string GenerateRootFolderName()
        {
            var drive = new DriveInfo(OriginalPath);

            if (drive.IsReady)
            {
                // Example: a ready drive labelled Data at D:\ yields "Data (D)" after the
                // backslash and colon are trimmed from its name.
                return string.Format("{0} ({1})", drive.VolumeLabel, drive.Name.TrimEnd('\\', ':'));
            }

            return OriginalPath;
        }
        #endregion
    }
}
