/*
 * Persists a list of recently added files as JSON at one path. Initialize stores the path and
 * creates the JSON loader, and Load and Save expect it to have run first. One lock serializes all
 * three methods over that shared state. Load rebuilds a size-capped collection from the file, and
 * Save writes one back or deletes the file when it is empty.
 */
using System.Collections.Generic;

using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Format.JSON;

namespace Torrora.Media.Source
{
    public class MostRecentlyAddedFilesLoader : IMostRecentlyAddedLoader
    {
        private const int CacheSize = 80;

        private readonly object _jsonFileLoaderLock = new object();

        private IFilePath _filePath;

        private JsonFileLoader<List<RecentlyAddedFile>> _jsonFileLoader;

        public void Initialize(IFilePath filePath)
        {
            lock (_jsonFileLoaderLock)
            {
                Validate.AssertIsNull(_jsonFileLoader);

                _filePath = filePath;
                _jsonFileLoader = new JsonFileLoader<List<RecentlyAddedFile>>(filePath);
            }
        }

        public IMostRecentlyAddedItems Load()
        {
            lock (_jsonFileLoaderLock)
            {
                Validate.AssertNotNull(_jsonFileLoader);

                var result = new MostRecentlyAddedItems(CacheSize);

                // A missing file yields an empty collection rather than a load attempt.
                if ((_filePath == null) || !_filePath.Exists)
                {
                    return result;
                }

                var recentlyAddedFiles = _jsonFileLoader.Load();

                if (recentlyAddedFiles != null)
                {
                    foreach (var recentlyAddedFile in recentlyAddedFiles)
                    {
                        // Each stored entry is re-added with its own LastModified, so the
                        // collection gets its timestamps from the file.
                        result.Add(recentlyAddedFile, recentlyAddedFile.LastModified);
                    }
                }

                return result;
            }
        }

        public bool Save(IMostRecentlyAddedItems files)
        {
            lock (_jsonFileLoaderLock)
            {
                if ((_filePath == null) || (files == null))
                {
                    return false;
                }

                Validate.AssertNotNull(_jsonFileLoader);

                // An empty collection deletes the file instead of writing an empty list, and
                // reports false since nothing was saved.
                if (files.Count == 0)
                {
                    _filePath.TryDelete();
                    return false;
                }

                return _jsonFileLoader.Save(files.ToSerializableItems());
            }
        }
    }
}
