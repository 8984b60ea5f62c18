/*
 * Collects from transaction files the folders that synced items live in and the files under each
 * folder. The result goes into a history that is written once and then read. Build fills the
 * history and freezes it. After Freeze the add methods throw InvalidOperationException, and before
 * Freeze the get methods throw it, so reads work only once building is finished. A single lock
 * guards all access.
 */
using System;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;

using System.Collections.Generic;


namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    public class FsdsImportHistoryBuilder
    {
        public static void Build(IEnumerable<ISyncTransactionDataAccess> transactionDataAccessFiles, FsdsImportHistory importHistory)
        {
            // deserialize contents of all files
            var transactionData = 
                transactionDataAccessFiles
                    .Where(trannie => trannie != null)
                    .SelectMany(trannie => trannie.GetSyncedItems(DataAccessPolicy.AttemptUpgrade))
                    .GroupBy(pair => pair.Value.ParentPath)
                    ;
            // The grouping query is deferred, so it is evaluated here and again by the loop,
            // reading each transaction file both times. Group keys that are not folder paths are
            // dropped here and skipped below, so their items never reach the history.
            importHistory.AddImportPaths(transactionData.Select(g => g.Key as IFolderPath).WhereNotNull());
            foreach (var g in transactionData)
            {
                var importPath = g.Key as IFolderPath;
                if (importPath == null)
                {
                    continue;
                }
                importHistory.AddImportedFiles(
                    importPath,
                    g.Select(pair => ((IManagedItem) pair.Value).FilePath as IFilePath).WhereNotNull()
                    );
            }
            importHistory.Freeze();
        }
    }

    public class FsdsImportHistory
    {
        readonly List<IFolderPath> _importPaths = new List<IFolderPath>();
        readonly IDictionary<IFolderPath, List<IFilePath>> _filesByImportPath = new Dictionary<IFolderPath, List<IFilePath>>();

        /// <summary>
        /// Guards both the frozen flag and the two collections.
        /// </summary>
        readonly object buildLock = new object();
        bool _frozen = false;

        public void AddImportPaths(IEnumerable<IFolderPath> importPaths)
        {
            lock (buildLock)
            {
                if (_frozen)
                {
                    throw new InvalidOperationException();
                }
                _importPaths.AddRange(importPaths);
            }
        }
        
        public void AddImportedFiles(IFolderPath importPath, IEnumerable<IFilePath> filePaths)
        {
            lock (buildLock)
            {
                if (_frozen)
                {
                    throw new InvalidOperationException();
                }
                List<IFilePath> fileList;
                // Repeated calls for the same folder append to one list and keep duplicates.
                if (!_filesByImportPath.TryGetValue(importPath, out fileList))
                {
                    fileList = new List<IFilePath>();
                    _filesByImportPath[importPath] = fileList;
                }
                fileList.AddRange(filePaths);
            }
        }
        
        public void Freeze()
        {
            lock (buildLock)
            {
                _frozen = true;
            }
        }
        
        public IEnumerable<IFolderPath> GetImportPaths()
        {
            lock (buildLock)
            {
                if (!_frozen)
                {
                    throw new InvalidOperationException();
                }
                // The stored list itself is returned.
                return _importPaths;
            }
        }
        
        public IEnumerable<IFilePath> GetImportedFiles(IFolderPath importPath)
        {
            lock (buildLock)
            {
                if (!_frozen)
                {
                    throw new InvalidOperationException();
                }
                List<IFilePath> files;
                if (_filesByImportPath.TryGetValue(importPath, out files))
                {
                    return files;
                }
                // A folder that is not known gives an empty list instead of null.
                return ReadOnlyList<IFilePath>.Empty;
            }
        }
    }
}
