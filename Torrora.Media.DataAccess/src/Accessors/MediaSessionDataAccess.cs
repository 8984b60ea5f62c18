/*
 * Base for a library's folder session store, where each record is a folder with a media id, path,
 * subfolder flag and shared flag. Derived classes supply only the default folders.
 * GetSessionFolders reloads from disk, upgrades old data versions and, if nothing is stored, seeds
 * the store with the defaults. Add, Remove, Commit, refresh and Dispose all go through
 * _storageLock. That lock is re-entrant on the same thread, so the nested locks and the Commit
 * calls inside refresh do not deadlock.
 */
using System.Collections.Generic;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    
public abstract class MediaSessionDataAccess : DisposableBase, IFolderLibrarySession
{
    private readonly LibraryIdentifier _libraryIdentifier;
    private readonly IntegerLibraryId _libraryId;
    private readonly object _storageLock = new object();
    private IDataAccessApi<MediaSessionInfo> _storage;

    protected abstract IEnumerable<IFolderPath> DefaultFolders { get; }

    protected MediaSessionDataAccess(IDataAccessApi<MediaSessionInfo> storage, LibraryIdentifier libraryIdentifier)
    {
        _storage = storage;
        _libraryIdentifier = libraryIdentifier;
        // Computed once from the identifier. Later changes to the id generator do not affect an
        // existing instance.
        _libraryId = LibraryIdGenerator.GetDesktopLibraryId(_libraryIdentifier);
    }

    public MediaSource MediaSource
    {
        // A direct cast of the identifier's numeric value.
        get { return (MediaSource)_libraryIdentifier; }
    }

    public IntegerLibraryId LibraryId
    {
        get { return _libraryId; }
    }

    /// <summary>
    /// When the loaded set is empty, the defaults are added through Add but not committed here.
    /// They reach disk only when Commit is called later.
    /// </summary>
    public ICollection<ILibraryFolder> GetSessionFolders()
    {
        ICollection<ILibraryFolder> folders = RefreshSessionDataFromDisk().Values;
        if (folders.Count == 0)
        {
            folders = GetDefaultFolderPaths();
        }
        return folders;
    }

    public bool Add(IntegerMediaId mediaId, IFolderPath folderPath, bool includeSubfolders, bool isShared)
    {
        lock (_storageLock)
        {
            return _storage.AddDataObject(new MediaSessionInfo(mediaId.AsInt64, folderPath.OriginalPath, includeSubfolders, isShared));
        }
    }

    public bool Remove(IntegerMediaId id)
    {
        lock (_storageLock)
        {
            return _storage.Remove(id.AsInt64);
        }
    }


    public void Commit()
    {
        lock (_storageLock)
        {
            _storage.Commit();
        }
    }

    /// <summary>
    /// Adds each default folder unless it, or any ancestor, was already added, by walking Parent
    /// until null. Order matters. With [C:\Media, C:\Media\Pics, D:\Vid], Pics is skipped because
    /// C:\Media is already in the set. With [C:\Media\Pics, C:\Media], both are added, because the
    /// ancestor walk only looks upward.
    /// </summary>
    private ICollection<ILibraryFolder> GetDefaultFolderPaths()
    {
        ICollection<ILibraryFolder> folders = new List<ILibraryFolder>();

        var createdFolders = new HashSet<IFolderPath>();
        var defaultFolders = new List<IFolderPath>(DefaultFolders);
        foreach (var folderPath in defaultFolders)
        {
            IFolderPath parent = folderPath;
            bool foundCreatedParent = false;
            // The walk starts at the folder itself, so an exact duplicate also counts as found.
            while (parent != null)
            {
                if (createdFolders.Contains(parent))
                {
                    foundCreatedParent = true;
                    break;
                }
                parent = parent.Parent;
            }
            if (!foundCreatedParent && createdFolders.Add(folderPath))
            {
                ILibraryFolder folder = new LibraryFolder(folderPath, true);
                // Each seeded folder gets an id derived from the folder itself and is stored with
                // subfolders included and shared set to true.
                Add(IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder(folder), folder, true, true);
                folders.Add(folder);
            }
        }

        return folders;
    }

    private IDictionary<IntegerMediaId, ILibraryFolder> RefreshSessionDataFromDisk()
    {
        lock (_storageLock)
        {
            // Reloads from disk before any upgrade or read, so the in-memory objects match the
            // file.
            _storage.RefreshDataObjectsFromDisk();
            UpgradeFromPreV30();
            // The objects are copied to a list before the try block. That way the rewrite below
            // has the full set even if building the dictionary fails.
            var infos = new List<MediaSessionInfo>(_storage.GetDataObjects());
            
            IDictionary<IntegerMediaId, ILibraryFolder> dictionary = new Dictionary<IntegerMediaId, ILibraryFolder>();
            try
            {
                foreach (MediaSessionInfo info in infos)
                {
                    var folder = new LibraryFolder(new FolderPath(info.FolderPath), info.IncludeSubfolders, info.IsShared);
                    dictionary.Add(new IntegerFsdsListId(info.MediaId), folder);
                }
            }
            catch (DataAccessException e)
            {
                FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_SYNCH_LOCAL_IO_ERROR);
            }

            if (_storage.CurrentDataVersion < new VersionInfo("7.1.0.0"))
            {
                lock (_storageLock)
                {
                    _storage.Clear();
                    foreach (var oldInfo in infos)
                    {
                        _storage.AddDataObject(oldInfo);
                    }
                    Commit();
                }
            }
            return dictionary;
        }
    }

    private void UpgradeFromPreV30()
    {
        lock (_storageLock)
        {
            if (_storage.CurrentDataVersion < new VersionInfo("3.0.0.0"))
            {
                _storage.Create();
                Commit();
            }
        }
    }

    /// <summary>
    /// Taking the lock makes disposal wait for any storage call in progress on another thread.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (_storageLock)
            {
                _storage.Dispose();
            }
        }
        base.Dispose(disposing);
    }
}
}
