/*
 * Holds the per-category metadata used by backup and restore, where each temporary file name is
 * the database or category name plus the shared archive extension.
 */
using System;

using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
    public class BackupCategoryMetaData
    {
        public string _name { get; set; }
        public string _filename { get; set; }
        public UInt64 _filesize { get; set; }
        public UInt64 _count { get; set; }
    }

    public class RestoreCategoryMetaData
    {
        public string _id { get; set; }
        public string _name { get; set; }
        public string _filename { get; set; }
        public UInt64 _filesize { get; set; }

        /// <summary>
        /// Uses the entry's Name as id and its DisplayName as label, so a Name of "contacts" gives
        /// the file name "contacts.tar".
        /// </summary>
        public RestoreCategoryMetaData(IBackupDatabaseInformation dbInfo)
        {
            _id = dbInfo.Name;
            _name = dbInfo.DisplayName;
            _filesize = dbInfo.Size;
            _filename = dbInfo.Name + Constants.backupCatFileExtension; //setting the temp file extensions depending on the database name
        }
    }
}
