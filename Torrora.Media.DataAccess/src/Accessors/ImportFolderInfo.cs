/*
 * Stored record of one import folder on one device, holding its path, device, kind and archive
 * time. The kind is kept as an int and the time as ticks. ArchiveNow and SetCurrent move a record
 * between Archived and Current. ImportFolderDataAccess removes a record, changes it and then adds
 * it back.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.DataAccess.Accessors
{
    internal class ImportFolderInfo
    {
        #region Constructors and Destructors

        public ImportFolderInfo()
        {
        }

        public ImportFolderInfo(
            string folderPath,
            uint deviceId,
            ImportFolderType importStatus)
            : this(folderPath, deviceId, importStatus, importStatus == ImportFolderType.Archived ? DateTime.Now : DateTime.MinValue)
        {
        }

        public ImportFolderInfo(string folderPath, uint deviceId, ImportFolderType importStatus, DateTime archiveDate)
        {
            FolderPath = folderPath;
            // The int hash plus the uint device id is computed as a long. For example, a hash of
            // 100 with device 7 gives Id 107, and a hash of -5 with device 7 gives 2.
            Id = folderPath.GetHashCode() + deviceId;
            DeviceId = deviceId;
            ImportFolderKind = (int) importStatus;
            ArchiveDate = archiveDate.Ticks;
        }

        #endregion

        #region Public Properties

        public long Id { get; private set; }

        public string FolderPath { get; set; }

        public uint DeviceId { get; set; }

        public int ImportFolderKind { get; set; }

        public long ArchiveDate { get; set; }

        #endregion

        internal void ArchiveNow()
        {
            // An already archived record keeps its original archive time and kind.
            if (ImportFolderKind == (int)ImportFolderType.Archived)
            {
                return;
            }
            ArchiveDate = DateTime.Now.Ticks;
            ImportFolderKind = (int) ImportFolderType.Archived;
        }

        internal void SetCurrent()
        {
            // Resets the archive time to DateTime.MinValue ticks, which is 0.
            ArchiveDate = DateTime.MinValue.Ticks;
            ImportFolderKind = (int)ImportFolderType.Current;
        }
    }

    public enum ImportFolderType
    {
        Current,
        Archived
    }
}
