/*
 * Helpers for choosing and preparing where a backup is written. CheckBackupFolder and
 * CheckBackupFile validate a target folder and clear an existing target file through DeleteFile.
 * CreateBackupFileName and GetBackupFileName each derive a name that does not collide with an
 * existing .bbb file by appending "-1", "-2" and so on. CreateBackupFileName returns only the
 * dated title, while GetBackupFileName returns a full path under the folder held by the main view
 * model's backup location. CategorySelectedResult carries a chosen target file with its ready
 * categories, their total size and any category errors.
 */
using System;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.BackupRestore.Resources;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torrora.Common.Filesystem;

namespace CalneVio.BackupRestore.Model
{
    public class BackupRestoreUtility
    {
        public static readonly String ErrorMessageListBulletPrefix = "    - ";

        /// <summary>
        /// Result holder for a category selection. ReadyCategoryList is created in the constructor,
        /// so it is never null, while Errors stays null until a caller assigns it.
        /// </summary>
        public class CategorySelectedResult
        {
            public CategorySelectedResult()
            {
                this.ReadyCategoryList = new List<IDatabaseInformation>();
            }

            public String FileFullName { get; set; }

            public ulong ReadyTotalSize { get; set; }

            public List<IDatabaseInformation> ReadyCategoryList { get; private set; }

            public CategoryErrorList Errors { get; set; }

        }

        /// <summary>
        /// Returns true only for a non-empty name whose FolderPath reports write access. Any
        /// exception from building or probing the path is logged and treated as false.
        /// </summary>
        public static Boolean CheckBackupFolder(String folderName)
        {
            if (String.IsNullOrEmpty(folderName))
            {
                return false;
            }

            try
            {
                FolderPath folderPath = new FolderPath(folderName);

                if (!folderPath.HasWriteAccess())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("CheckBackupFolder exception", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A true result means the name is non-empty and nothing is left at that path, because an
        /// existing file is deleted first. False means the name was empty or the delete failed.
        /// </summary>
        public static Boolean CheckBackupFile(String backupFileName)
        {
            if (String.IsNullOrEmpty(backupFileName))
            {
                return false;
            }

            if (File.Exists(backupFileName) && !DeleteFile(backupFileName))
            {
                LogService.Logger.ErrorFormat("Can't delete the existed backup file ({0}).", backupFileName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports true when the file is gone afterwards, including when it never existed. It
        /// reports false only when File.Delete throws, and that exception is logged, not rethrown.
        /// </summary>
        public static Boolean DeleteFile(String fileName)
        {
            Boolean success = false;
            LogService.Logger.InfoFormat("Delete the backup file ({0}).", fileName);
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                    success = true;
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("Can't delete the backup file.", ex);
                }
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns friendlyName plus the current short date in parentheses, with invalid file name
        /// characters turned into underscores, and without folder or extension. A folder string
        /// shorter than two characters gives null. If the folder exists or can be created, "-1",
        /// "-2" and so on are appended until folder\title.bbb names no existing file. If creating
        /// the folder fails, the base title is returned unchecked.
        /// </summary>
        public static string CreateBackupFileName(string folder, string friendlyName)
        {
            if (folder == null || folder.Length < 2)
            {
                return null;
            }

            Boolean needToCreateFolderFailed = false;
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Directory exception", ex);
                needToCreateFolderFailed = true;
            }

            StringBuilder fileFullName = new StringBuilder(folder);
            StringBuilder title = new StringBuilder();
            StringBuilder fileExt = new StringBuilder();

            // Adding the separator here lets folderNameLength mark where the file name starts, so
            // the retry loop can cut back to it.
            if (folder[folder.Length - 1] != '\\')
            {
                fileFullName.Append("\\");
            }

            int folderNameLength = fileFullName.Length;

            title.Append(friendlyName);

            // A new DateTimeFormatInfo carries the invariant short date pattern. Its slashes would
            // become underscores in the invalid-character pass below, so swapping them for hyphens
            // keeps the date readable.
            DateTimeFormatInfo ourDateTimeFormatInfo = new DateTimeFormatInfo();
            if (ourDateTimeFormatInfo.DateSeparator == "/")
            {
                ourDateTimeFormatInfo.DateSeparator = "-";
            }

            string dateStr = DateTime.Now.ToString("d", ourDateTimeFormatInfo);

            title.Append(" (");
            title.Append(dateStr);
            title.Append(")");

            int titleLength = title.Length;
            string titleCheck = title.ToString();

            foreach (char validationChar in System.IO.Path.GetInvalidFileNameChars())
            {
                if (titleCheck.Contains(validationChar.ToString()))
                {
                    title.Replace(validationChar, '_');
                }
            }

            fileExt.Clear();
            fileExt.Append(title.ToString());
            fileExt.Append(".bbb");

            if (!needToCreateFolderFailed)
            {
                fileFullName.Append(fileExt);

                int index = 1;
                // Each pass cuts both builders back to their saved lengths before appending the
                // next suffix, so a title T yields T-1, then T-2, never T-1-2.
                while (System.IO.File.Exists(fileFullName.ToString()))
                {
                    fileFullName.Remove(folderNameLength, fileFullName.Length - folderNameLength);
                    title.Remove(titleLength, title.Length - titleLength);
                    title.Append("-");
                    title.Append(index.ToString());

                    fileExt.Clear();
                    fileExt.Append(title.ToString());
                    fileExt.Append(".bbb");

                    fileFullName.Append(fileExt);
                    index++;
                }
            }
            return title.ToString();
        }

        /// <summary>
        /// Returns a full path with the .bbb extension, or null when the configured backup folder
        /// or filename is empty. Example: folder C:\B and name N give C:\B\N.bbb if that is free,
        /// otherwise the first free one of C:\B\N-1.bbb, C:\B\N-2.bbb and so on.
        /// </summary>
        public static string GetBackupFileName(string filename)
        {
            string baseDirectory = BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath;
            if (String.IsNullOrEmpty(baseDirectory) || 
                String.IsNullOrEmpty(filename))
            {
                return null;
            }

            StringBuilder fileFullName = new StringBuilder(baseDirectory);

            if (baseDirectory[baseDirectory.Length - 1] != '\\')
            {
                fileFullName.Append("\\");
            }

            fileFullName.Append(filename);

            string fullpath = fileFullName.ToString();
            string fullpathWithExtension = fullpath + ".bbb";
            if (!File.Exists(fullpathWithExtension))
            {
                return fullpathWithExtension;
            }
            else
            {
                int index = 1;
                while (true)
                {
                    fullpathWithExtension = fullpath + "-" + index + ".bbb";
                    if (!File.Exists(fullpathWithExtension))
                    {
                        return fullpathWithExtension;
                    }
                    index++;
                }
            }
        }

    }
}
