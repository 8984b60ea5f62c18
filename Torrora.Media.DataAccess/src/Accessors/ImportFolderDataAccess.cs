/*
 * Keeps a register of import folders for each device on top of an IDataAccessApi store and exposes
 * its entries as ImportFolderDescription values. Every read first reloads the store from disk and
 * checks the data version. If the data is neither current nor upgradeable, the store is recreated.
 * Update retires an old folder and makes a new one current by removing records and adding changed
 * ones back, then commits. One lock object guards all access to the store. Because C# locks are
 * re-entrant, the helpers can lock again while Update already holds the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Transport;
using Torrora.Common.Utilities;

namespace Torrora.Media.DataAccess.Accessors
{
    public class ImportFolderDataAccess : DisposableBase
    {
        #region Fields

        private readonly IDataAccessApi<ImportFolderInfo> _storage;

        /// <summary>
        /// Guards every call on _storage, including those made from nested helpers.
        /// </summary>
        private readonly object _storageLock = new object();

        /// <summary>
        /// Threshold for IsDataUpgradeable: data whose CurrentDataVersion is at or above this value
        /// is left in place rather than recreated.
        /// </summary>
        private readonly VersionInfo _upgradeableVersion = new VersionInfo();

        #endregion

        #region Constructors and Destructors

        internal ImportFolderDataAccess(IDataAccessApi<ImportFolderInfo> storage)
        {
            _storage = storage;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reloads from disk, then copies each record into a new description list, so changes made
        /// to the list never reach the store.
        /// </summary>
        public IList<ImportFolderDescription> GetKnownImportFolders()
        {
            IEnumerable<ImportFolderInfo> storage = RefreshSessionDataFromDisk();

            var importFolderPaths = new List<ImportFolderDescription>();
            lock (_storageLock)
            {
                foreach (var importFolderInfo in storage)
                {
                    importFolderPaths.Add(new ImportFolderDescription(importFolderInfo));
                }
            }

            return importFolderPaths;
        }

        /// <summary>
        /// Retires oldImportFolderPath and makes newImportFolderPath current for deviceId, then
        /// commits. It returns true only when both halves succeed. A null old path counts as a
        /// successful retire.
        /// </summary>
        public bool Update(IFolderPath oldImportFolderPath, IFolderPath newImportFolderPath, uint deviceId)
        {
            // The query is lazy, but it runs over a list copied from the store, so the Remove and
            // Add calls below do not change what it yields.
            IEnumerable<ImportFolderInfo> deviceImportFolders = from i in GetKnownImportFolderInfos() where i.DeviceId.Equals(deviceId) select i;

            // Starts as true when there is no old folder, so the result then depends only on the
            // add step.
            bool removeWasSuccessful = oldImportFolderPath == null;
            bool addWasSuccessful;
            lock (_storageLock)
            {
                #region Update the existing item on file

                if (oldImportFolderPath != null)
                {
                    // Matches by exact, case-sensitive string equality on OriginalPath.
                    if (deviceImportFolders.Any(i => i.FolderPath == oldImportFolderPath.OriginalPath))
                    {
                        //See if import folder is already in the register. If so, retire it.
                        ImportFolderInfo importFolderInfo = deviceImportFolders.First(i => i.FolderPath == oldImportFolderPath.OriginalPath);
                        // The record is removed before ArchiveNow changes it, then added back. Its
                        // Id stays the same, because Id is set only in the constructor.
                        removeWasSuccessful = Remove(importFolderInfo);
                        importFolderInfo.ArchiveNow();
                        removeWasSuccessful = removeWasSuccessful && Add(importFolderInfo);
                    }
                    else
                    {
                        //The import folder doesn't exist in the register, so record the import folder as retired.
                        var archivedImportFolderInfo = new ImportFolderInfo(oldImportFolderPath.OriginalPath, deviceId, ImportFolderType.Archived);
                        // An unknown old path is still recorded, as a new Archived entry that the
                        // three-argument constructor stamps with the current time.
                        removeWasSuccessful = Add(archivedImportFolderInfo);
                    }
                }
                #endregion

                #region Add the new folder to the device, or make it current
                

                // newImportFolderPath must not be null, because its OriginalPath is read here. If
                // the old and new paths are equal, the object archived above is found again, then
                // removed and re-added as Current.
                ImportFolderInfo newImportFolderInfo = deviceImportFolders.FirstOrDefault(i => i.FolderPath.Equals(newImportFolderPath.OriginalPath));
                bool importFolderExists = newImportFolderInfo != null;
                if (!importFolderExists)
                {
                    //If the new folder is not in the register, then add it as a new entry.
                    addWasSuccessful = Add(newImportFolderPath, deviceId);
                }
                else
                {
                    //If the new folder is in the register, then update it, and make it current.
                    addWasSuccessful = Remove(newImportFolderInfo);
                    newImportFolderInfo.SetCurrent();
                    addWasSuccessful = addWasSuccessful && Add(newImportFolderInfo);
                }

                #endregion
            }

            // Commit runs whether or not the steps above succeeded.
            Commit();

            return removeWasSuccessful && addWasSuccessful;
        }

        /// <summary>
        /// Reloads from disk and returns a copy taken under the lock, so callers can enumerate it
        /// while the store changes.
        /// </summary>
        private IList<ImportFolderInfo> GetKnownImportFolderInfos()
        {
            IEnumerable<ImportFolderInfo> storage = RefreshSessionDataFromDisk();

            List<ImportFolderInfo> importFolderPaths;
            lock (_storageLock)
            {
                importFolderPaths = new List<ImportFolderInfo>(storage);
            }

            return importFolderPaths;
        }

        #endregion

        #region Methods

        private bool Add(IFolderPath importFolderPath, uint deviceId)
        {
            // A new folder starts as Current, with ArchiveDate set to DateTime.MinValue.
            return Add(new ImportFolderInfo(importFolderPath.OriginalPath, deviceId, ImportFolderType.Current, DateTime.MinValue));
        }

        private bool Add(ImportFolderInfo importFolderInfo)
        {
            bool addWasSuccessful;
            lock (_storageLock)
            {
                addWasSuccessful = _storage.AddDataObject(importFolderInfo);
            }

            return addWasSuccessful;
        }

        private bool Remove(ImportFolderInfo importFolderInfo)
        {
            bool removeWasSuccessful;
            lock (_storageLock)
            {
                // Removal is keyed on Id alone.
                removeWasSuccessful = _storage.Remove(importFolderInfo.Id);
            }

            return removeWasSuccessful;
        }

        public void Commit()
        {
            lock (_storageLock)
            {
                _storage.Commit();
            }
        }

        /// <summary>
        /// Order matters here. Reloading comes first so that the version check sees the disk
        /// contents. GetDataObjects runs last, so it reads the store after any recreation.
        /// </summary>
        private IEnumerable<ImportFolderInfo> RefreshSessionDataFromDisk()
        {
            IEnumerable<ImportFolderInfo> storage;
            lock (_storageLock)
            {
                _storage.RefreshDataObjectsFromDisk();
                EnsureDataIsAtCurrentVersion();
                storage = _storage.GetDataObjects();
            }

            return storage;
        }

        /// <summary>
        /// Returns early when the data is current or upgradeable. Otherwise it calls Create on the
        /// store and commits at once.
        /// </summary>
        private void EnsureDataIsAtCurrentVersion()
        {
            lock (_storageLock)
            {
                if (_storage.IsDataAtCurrentVersion() || IsDataUpgradeable())
                {
                    return;
                }

                _storage.Create();
                Commit();
            }
        }

        private bool IsDataUpgradeable()
        {
            return _storage.CurrentDataVersion >= _upgradeableVersion;
        }

        /// <summary>
        /// Disposes the store under the lock so that no locked call is running on it at that
        /// moment. This happens only on explicit disposal.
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

        #endregion
    }

    /// <summary>
    /// Public read model of an ImportFolderInfo. It turns the stored string path, int kind and tick
    /// count back into a FolderPath, an ImportFolderType and a DateTime.
    /// </summary>
    public class ImportFolderDescription
    {
        #region Constructors and Destructors

        internal ImportFolderDescription(ImportFolderInfo info)
        {
            FolderPath = new FolderPath(info.FolderPath);
            DeviceId = info.DeviceId;
            Id = info.Id;
            ImportFolderKind = (ImportFolderType)info.ImportFolderKind;
            // A Current record stores DateTime.MinValue ticks, which is 0, so it comes back as
            // DateTime.MinValue.
            ArchiveDate = new DateTime(info.ArchiveDate);
        }

        #endregion

        #region Public Properties

        public long Id { get; private set; }
        public IFolderPath FolderPath { get; set; }
        public uint DeviceId { get; set; }
        public ImportFolderType ImportFolderKind { get; set; }
        public DateTime ArchiveDate { get; set; }

        #endregion
    }
}
