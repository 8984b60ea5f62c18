/*
 * Supports a backup and restore screen by checking backup categories against a device's
 * categories, splitting chosen categories into ready and not-ready groups, and preparing the
 * folder and file names a backup is written to. CompareCategories walks a fixed order of checks
 * and returns a CategoryComparisonResult, which GetStateForComparison folds into a CategoryState.
 * CreateErrorMessage groups categories by those same CategoryState values into one localized
 * message. File helpers build ".bbb" names that do not collide with existing files by adding "-1",
 * "-2" and so on. The WPF converters at the end turn load states, flags and sizes into localized
 * text or Visibility for bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Torrora.Common.Filesystem;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common.ViewModel.Helpers;
using SizeConverter = CalneVio.Common.ViewModel.Helpers.SizeConverter;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Pairs a device category list with a free-space count that stays zero until something assigns
    /// it.
    /// </summary>
    internal class DevicePreflightInfo
    {
        public IDeviceDatabaseList categories;
        public ulong freeSpace = 0;
    }

    /// <summary>
    /// Result of GetSelectedCategories: categories whose device state is ready, together with their
    /// summed size, and the chosen categories that are not ready.
    /// </summary>
    public class CategorySelectedResult
    {
        public CategorySelectedResult()
        {
            // Both lists are created here and their setters are private, so callers can always Add
            // to them without a null check and cannot swap in another list.
            ReadyCategoryList = new List<IDatabaseInformation>();
            DeprecatedList = new List<IDatabaseInformation>();
        }

        public string FileFullName { get; set; }

        /// <summary>
        /// Sum of Size over ReadyCategoryList as GetSelectedCategories fills it; it is a plain
        /// ulong sum.
        /// </summary>
        public ulong ReadyTotalSize { get; set; }

        public List<IDatabaseInformation> ReadyCategoryList { get; private set; }

        public List<IDatabaseInformation> DeprecatedList { get; private set; }
    }

    /// <summary>
    /// backup utility
    /// </summary>
    public class BackupRestoreUtility
    {
        #region Utility methods

        /// <summary>
        /// Outcomes of CompareCategories, with source and destination variants kept apart;
        /// GetStateForComparison merges each such pair into a single CategoryState.
        /// </summary>
        public enum CategoryComparisonResult
        {
            /// <summary>
            /// Everything checks out
            /// </summary>
            Ok,
            /// <summary>
            /// Category cannot be found in the SyncManager's list of categories
            /// </summary>
            NotOnDevice,
            /// <summary>
            /// Source category is missing at least one BBID
            /// </summary>
            NoBbidOnSource,
            /// <summary>
            /// Destination category is missing at least one BBID
            /// </summary>
            NoBbidOnDestination,
            /// <summary>
            /// All BBIDs are present, but source's BBID is not one of the destination's
            /// </summary>
            BbidMismatch,
            /// <summary>
            /// Source workspace is missing key ID
            /// </summary>
            NoWorkspaceSource,
            /// <summary>
            /// Destination workspace is missing key ID
            /// </summary>
            NoWorkspaceDestination,
            /// <summary>
            /// All key IDs are present, but source key ID is not one of the destination key ID
            /// </summary>
            WorkspaceMismatch,
            /// <summary>
            /// Policy has disallowed restore Category
            /// </summary>
            Policy_Disallowed
        };

        /// <summary>
        /// Pure mapping: for example NoWorkspaceSource and NoWorkspaceDestination both give
        /// CATEGORY_WORKSPACE_NOT_CONFIGURED, and NoBbidOnSource and NoBbidOnDestination both give
        /// CATEGORY_NOT_CONFIGURED. The default branch returns CATEGORY_READY, so a new enum value
        /// added without its own case would be treated as ready.
        /// </summary>
        public static CategoryState GetStateForComparison(CategoryComparisonResult comparison)
        {
            switch(comparison)
            {
                case CategoryComparisonResult.Ok:
                    return CategoryState.CATEGORY_READY;
                case CategoryComparisonResult.NotOnDevice:
                    return CategoryState.CATEGORY_NOT_ON_DEVICE;
                case CategoryComparisonResult.NoBbidOnSource:
                case CategoryComparisonResult.NoBbidOnDestination:
                    return CategoryState.CATEGORY_NOT_CONFIGURED;
                case CategoryComparisonResult.BbidMismatch:
                    return CategoryState.CATEGORY_BBID_MISMATCH;
                case CategoryComparisonResult.NoWorkspaceSource:
                case CategoryComparisonResult.NoWorkspaceDestination:
                    return CategoryState.CATEGORY_WORKSPACE_NOT_CONFIGURED;
                case CategoryComparisonResult.WorkspaceMismatch:
                    return CategoryState.CATEGORY_WORKSPACE_MISMATCH;
                case CategoryComparisonResult.Policy_Disallowed:
                    return CategoryState.CATEGORY_POLICY_DISALLOWED;
                default:
                    return CategoryState.CATEGORY_READY;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one wins: null list, name missing from
        /// the destination, the ignore flag, source state, destination policy, then key IDs.
        /// Because of this order, a category that is missing from the destination is reported even
        /// when ignoreAllErrors is true.
        /// </summary>
        public static CategoryComparisonResult CompareCategories(IDatabaseInformation backupSelectedCategory, IDeviceDatabaseList destinationDeviceCategories, bool ignoreAllErrors = false)
        {
            if (destinationDeviceCategories == null)
            {
                return CategoryComparisonResult.NotOnDevice;
            }

            // When the name is missing, the perimeter type comes from the backup category, because
            // no destination entry exists yet; in the later checks it comes from the destination
            // entry.
            if (!destinationDeviceCategories.ContainsKey(backupSelectedCategory.Name))
            {
                if (backupSelectedCategory.PerimeterType == CategoryPerimeterType.Workspace)
                {
                    return CategoryComparisonResult.NoWorkspaceDestination;
                }

                return CategoryComparisonResult.NotOnDevice;
            }

            // The ignore flag only skips the checks that follow; a category must still exist on
            // the destination to count as Ok.
            if (ignoreAllErrors)
            {
                return CategoryComparisonResult.Ok;
            }

            // A source already marked not configured fails before the destination entry is looked
            // at.
            if (backupSelectedCategory.State == CategoryState.CATEGORY_NOT_CONFIGURED)
            {
                return CategoryComparisonResult.NoBbidOnSource;
            }

            // The indexer cannot miss here because ContainsKey succeeded above.
            IDeviceDatabaseInformation destinationDeviceCategory = destinationDeviceCategories[backupSelectedCategory.Name];
            //check the policy:
            if (destinationDeviceCategory.State == CategoryState.CATEGORY_POLICY_DISALLOWED)
            {
                return CategoryComparisonResult.Policy_Disallowed;
            }

            // The destination counts as having key IDs only when its list is non-empty and its
            // first entry is non-empty; only the first entry decides this.
            if (destinationDeviceCategory.KeyIdList != null && destinationDeviceCategory.KeyIdList.Count > 0 && !string.IsNullOrEmpty(destinationDeviceCategory.KeyIdList[0]))
            {
                // The list has IDs but the destination's own KeyId is empty, so the destination is
                // reported as not configured rather than mismatched.
                if (String.IsNullOrEmpty(destinationDeviceCategory.KeyId))
                {
                    if (destinationDeviceCategory.PerimeterType == CategoryPerimeterType.Workspace)
                    {
                        return CategoryComparisonResult.NoWorkspaceDestination;
                    }

                    return CategoryComparisonResult.NoBbidOnDestination;
                }

                // A linear search for the source KeyId. An empty source KeyId never matches, so it
                // ends as a mismatch. Example: destination list {"A","B"} with source "B" is Ok;
                // with source "C" the result is BbidMismatch, or WorkspaceMismatch for a workspace
                // destination.
                bool found = false;
                foreach (string id in destinationDeviceCategory.KeyIdList)
                {
                    if (!string.IsNullOrEmpty(backupSelectedCategory.KeyId) && id == backupSelectedCategory.KeyId)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (destinationDeviceCategory.PerimeterType == CategoryPerimeterType.Workspace)
                    {
                        return CategoryComparisonResult.WorkspaceMismatch;
                    }

                    return CategoryComparisonResult.BbidMismatch;
                }
            }
            else if (backupSelectedCategory.KeyId != null)
            {
                if (destinationDeviceCategory.PerimeterType == CategoryPerimeterType.Workspace)
                {
                    return CategoryComparisonResult.NoWorkspaceDestination;
                }

                return CategoryComparisonResult.NoBbidOnDestination;
            }
            else
            {
                if (destinationDeviceCategory.PerimeterType == CategoryPerimeterType.Workspace)
                {
                    return CategoryComparisonResult.NoWorkspaceSource;
                }

                return CategoryComparisonResult.NoBbidOnSource;
            }

            // Reached only when the destination has key IDs and one of them equals the source
            // KeyId.
            return CategoryComparisonResult.Ok;
        }

        /// <summary>
        /// The migration flag picks which category type counts, MIGRATION or BACKUP, and other
        /// types are skipped. When allSelected is true, the categories argument is never read and
        /// every matching device category is used. Otherwise only entries marked Selected whose
        /// name exists in deviceCategories are used. In both branches the device's own entry is
        /// stored, and its State decides whether it goes to the ready list or the deprecated list.
        /// </summary>
        public static CategorySelectedResult GetSelectedCategories(IDeviceDatabaseList deviceCategories, IEnumerable<BackupCategoryInfo> categories, bool allSelected, bool migration = false)
        {
            CategorySelectedResult retult = new CategorySelectedResult();
            if (allSelected)
            {
                foreach (KeyValuePair<string, IDeviceDatabaseInformation> kvp in deviceCategories)
                {
                    if ((migration && kvp.Value.Type == CategoryType.MIGRATION) || (!migration && kvp.Value.Type == CategoryType.BACKUP))
                    {
                        if (kvp.Value.State == CategoryState.CATEGORY_READY)
                        {
                            retult.ReadyCategoryList.Add(kvp.Value);
                            // The size is added only for ready categories, so ReadyTotalSize never
                            // counts deprecated entries.
                            retult.ReadyTotalSize += kvp.Value.Size;
                        }
                        else
                        {
                            LogService.Logger.InfoFormat("Select category all - the category ({0}) state is {1}.", kvp.Key, kvp.Value.State);
                            retult.DeprecatedList.Add(kvp.Value);
                        }
                    }
                }
            }
            else
            {
                foreach (BackupCategoryInfo category in categories)
                {
                    // Selected names that the device does not list are dropped silently and appear
                    // in neither result list.
                    if (category.Selected == true && deviceCategories.ContainsKey(category.CategoryInfo.Name))
                    {
                        if ((migration && deviceCategories[category.CategoryInfo.Name].Type == CategoryType.MIGRATION) || (!migration && deviceCategories[category.CategoryInfo.Name].Type == CategoryType.BACKUP))
                        {
                            // Readiness is judged by the device entry's state, not by the state
                            // carried on the BackupCategoryInfo.
                            if (deviceCategories[category.CategoryInfo.Name].State == CategoryState.CATEGORY_READY)
                            {
                                retult.ReadyCategoryList.Add(deviceCategories[category.CategoryInfo.Name]);
                                retult.ReadyTotalSize += deviceCategories[category.CategoryInfo.Name].Size;
                            }
                            else
                            {
                                LogService.Logger.InfoFormat("Select categories - the category ({0}) state is {1}.", category.CategoryInfo.Name, category.CategoryInfo.State);
                                retult.DeprecatedList.Add(deviceCategories[category.CategoryInfo.Name]);
                            }
                        }
                    }
                }
            }

            return retult;
        }

        /// <summary>
        /// Returns false for an empty name, for a folder without write access, or when FolderPath
        /// throws; the exception is logged and swallowed.
        /// </summary>
        public static bool CheckBackupFolder(string folderName)
        {
            if (String.IsNullOrEmpty(folderName))
            {
                return false;
            }

            //check if the backup folder is writable.
            try
            {
                var folderPath = new FolderPath(folderName);
                if (!folderPath.HasWriteAccess())
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                LogService.Logger.Error("CheckBackupFolder exception", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the way for a new backup by deleting any file already at that path. It returns
        /// false only for an empty name or a failed delete, and returns true when no file exists.
        /// </summary>
        public static bool CheckBackupFile(string backupFileName)
        {
            if (String.IsNullOrEmpty(backupFileName))
            {
                return false;
            }

            if (File.Exists(backupFileName))
            {
                if (!DeleteFile(backupFileName))
                {
                    LogService.Logger.ErrorFormat("Can't delete the existed backup file ({0}).", backupFileName);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the file is gone afterwards, including when it never existed. It
        /// returns false only when File.Delete throws; that exception is logged, not rethrown.
        /// </summary>
        public static bool DeleteFile(string fileName)
        {
            bool result = false;

            LogService.Logger.InfoFormat("Delete the backup file ({0}).", fileName);
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                    result = true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("Can't delete the backup file.", e);
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns a bare file name with no folder and no ".bbb" extension, such as "Name (date)",
        /// or "Name (date)-1" when the first name is taken in the folder. Returns null when the
        /// folder is null or shorter than two characters. If creating the directory fails, the
        /// error is logged, the uniqueness loop is skipped, and the base name is still returned.
        /// </summary>
        public static string CreateBackupFileName(string folder, string friendlyName)
        {
            if ((folder == null) || (folder.Length < 2))
            {
                return null;
            }

            bool error = false;

            //Create the backup folder.
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Directory exception", e);
                error = true;
            }

            StringBuilder sbFullFile = new StringBuilder(folder);
            StringBuilder sbFileName = new StringBuilder();
            StringBuilder sbFileFullName = new StringBuilder();
            // A backslash separator is appended only when the folder does not already end with
            // one, so no doubled separator is written.
            if (!folder[folder.Length - 1].Equals('\\'))
            {
                sbFullFile.Append("\\");
            }

            // This prefix length marks where the file part starts, so the loop below can cut back
            // to the bare folder path.
            int fullFilePrefixLen = sbFullFile.Length;
            sbFileName.Append(friendlyName);
            // A freshly constructed DateTimeFormatInfo uses invariant patterns; swapping a "/"
            // separator for "-" keeps the short date label free of slashes, which are invalid in
            // file names.
            DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
            if (dtFormat.DateSeparator == "/")
            {
                dtFormat.DateSeparator = "-";
            }

            string dateLabel = DateTime.Now.ToString("d", dtFormat);
            sbFileName.Append(" (");
            sbFileName.Append(dateLabel);
            sbFileName.Append(")");

            // Taken before the invalid-character pass, which is still valid because Replace swaps
            // one char for one char and keeps the length.
            int fileNamePrefixLen = sbFileName.Length;
            string fileName = sbFileName.ToString();
            // Each character that is invalid in a file name becomes '_', so a friendly name such
            // as "a:b" ends up as "a_b".
            char[] invalidFilechar = Path.GetInvalidFileNameChars();
            foreach (char invalid in invalidFilechar)
            {
                if (fileName.Contains(invalid.ToString()))
                {
                    sbFileName.Replace(invalid, '_');
                }
            }

            sbFileFullName.Clear();
            sbFileFullName.Append(sbFileName.ToString());
            sbFileFullName.Append(".bbb");
            if (!error)
            {
                //Create the file
                //The Backup File Name followd by (TodayDate).bbb   , and if the counter is 1 followed by (TodayDate)-1.bbb  and so on...
                sbFullFile.Append(sbFileFullName);
                int counter = 1;
                while (File.Exists(sbFullFile.ToString()))
                {
                    // Both builders are cut back to their prefixes before the next counter is
                    // appended, so suffixes do not pile up as "-1-2".
                    sbFullFile.Remove(fullFilePrefixLen, (sbFullFile.Length - fullFilePrefixLen));
                    sbFileName.Remove(fileNamePrefixLen, (sbFileName.Length - fileNamePrefixLen));
                    sbFileName.Append("-");
                    sbFileName.Append(counter);
                    sbFileFullName.Clear();
                    sbFileFullName.Append(sbFileName.ToString());
                    sbFileFullName.Append(".bbb");
                    sbFullFile.Append(sbFileFullName);
                    counter++;
                }
            }

            return sbFileName.ToString();
        }

        /// <summary>
        /// Builds a full ".bbb" path in the backup location that MainViewModel holds, using
        /// filename exactly as given: unlike CreateBackupFileName, it neither replaces invalid
        /// characters nor creates the folder. Returns null if the folder or filename is empty.
        /// Example: if "X.bbb" and "X-1.bbb" exist, the result is "X-2.bbb".
        /// </summary>
        public static string GetBackupFileName(string filename)
        {
            string folder = BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath;
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(filename))
            {
                return null;
            }

            StringBuilder sbFullFile = new StringBuilder(folder);

            if (!folder[folder.Length - 1].Equals('\\'))
            {
                sbFullFile.Append("\\");
            }

            sbFullFile.Append(filename);

            string fullFile = sbFullFile.ToString();
            string fullPath = fullFile + ".bbb";

            if ( !File.Exists(fullPath) )
            {
                return fullPath;
            }

            // No upper bound; the loop stops at the first index whose path does not exist.
            for (int i = 1; true; i++)
            {
                fullPath = fullFile + "-" + i + ".bbb";
                if (!File.Exists(fullPath))
                {
                    break;
                }
            }

            return fullPath;
        }

        /// <summary>
        /// Indent and dash placed before each category display name listed under an error heading.
        /// </summary>
        public static readonly String ErrorMessageListBulletPrefix = "    - ";

        /// <summary>
        /// Sorts categories into buckets by State and writes each non-empty bucket as a heading,
        /// one bulleted display name per line, and a blank line, in a fixed order. States without a
        /// case, such as ready, are ignored. Not-on-device categories only set a workspace or
        /// personal flag, so their names are never listed.
        /// </summary>
        public static string CreateErrorMessage(Operation operation, List<IDatabaseInformation> errorList)
        {
            StringBuilder errorMsg = new StringBuilder();

            bool noConfiguredWorkspace = false;
            bool noConfiguredPersonalSpace = false;

            List<String> bbidNotConfigureList = new List<string>();
            List<String> bbidMismatchList = new List<string>();
            List<String> workspaceNotConfigureList = new List<string>();
            List<String> workspaceMismatchList = new List<string>();
            List<String> workspaceNoLicenseList = new List<string>();
            List<String> policyDisallowedList = new List<string>();

            foreach (IDatabaseInformation category in errorList)
            {
                switch (category.State)
                {
                    case CategoryState.CATEGORY_NOT_CONFIGURED:
                        bbidNotConfigureList.Add(category.DisplayName);
                        break;
                    case CategoryState.CATEGORY_BBID_MISMATCH:
                        bbidMismatchList.Add(category.DisplayName);
                        break;
                    // Categories in this state are listed under WorkspaceKeyMissedError, while
                    // CATEGORY_WORKSPACE_NOT_LICENSED ones below are listed under
                    // WorkspaceLockedError, whatever the list names suggest.
                    case CategoryState.CATEGORY_WORKSPACE_NOT_CONFIGURED:
                        workspaceNoLicenseList.Add(category.DisplayName);
                        break;
                    case CategoryState.CATEGORY_POLICY_DISALLOWED:
                        policyDisallowedList.Add(category.DisplayName);
                        break;
                    case CategoryState.CATEGORY_WORKSPACE_MISMATCH:
                        workspaceMismatchList.Add(category.DisplayName);
                        break;
                    case CategoryState.CATEGORY_WORKSPACE_NOT_LICENSED:
                        workspaceNotConfigureList.Add(category.DisplayName);
                        break;
                    case CategoryState.CATEGORY_NOT_ON_DEVICE:
                        if (category.PerimeterType == CategoryPerimeterType.Workspace)
                        {
                            noConfiguredWorkspace = true;
                        }
                        else
                        {
                            noConfiguredPersonalSpace = true;
                        }
                        break;
                }
            }

            if (noConfiguredWorkspace)
            {
                errorMsg.AppendLine(Language.RestoreWorkspaceNotConfigError);
                errorMsg.AppendLine();
            }

            if (noConfiguredPersonalSpace)
            {
                errorMsg.AppendLine(Language.RestoreNoPersonalPerimeterError);
                errorMsg.AppendLine();
            }

            if (bbidNotConfigureList.Count > 0)
            {
                // The heading text names the operation: BACKUP gives the backup wording, and any
                // other Operation value gives the restore wording.
                errorMsg.AppendLine(String.Format(Language.BBIDMissedError, (operation == Operation.BACKUP) ? Language.OperationBackup : Language.OperationRestore));
                foreach (String displayName in bbidNotConfigureList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            if (bbidMismatchList.Count > 0)
            {
                errorMsg.AppendLine(Language.BBIDMissMatchedError);
                foreach (String displayName in bbidMismatchList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            if (policyDisallowedList.Count > 0)
            {
                errorMsg.AppendLine(Language.CategoryPolicyDisallowedList);
                foreach (String displayName in policyDisallowedList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            if (workspaceNotConfigureList.Count > 0)
            {
                errorMsg.AppendLine(String.Format(Language.WorkspaceLockedError, (operation == Operation.BACKUP) ? Language.OperationBackup : Language.OperationRestore));
                foreach (String displayName in workspaceNotConfigureList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            if (workspaceMismatchList.Count > 0)
            {
                errorMsg.AppendLine(Language.WorkspaceMissMatchedError);
                foreach (String displayName in workspaceMismatchList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            if (workspaceNoLicenseList.Count > 0)
            {
                errorMsg.AppendLine(Language.WorkspaceKeyMissedError);
                foreach (String displayName in workspaceNoLicenseList)
                {
                    errorMsg.AppendLine(ErrorMessageListBulletPrefix + displayName);
                }
                errorMsg.AppendLine();
            }

            // Trim drops the trailing blank line after the last section; an empty or all-ready
            // input gives an empty string.
            return errorMsg.ToString().Trim();
        }

        #endregion
    }
    #region converter

    /// <summary>
    /// Formats a boxed bool as the backup type text; null is treated as a partial backup, and a
    /// non-bool value throws on the cast.
    /// </summary>
    public class BackupTypeTextConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object o, System.Type type, object parameter, CultureInfo culture)
        {
            bool fullBackup = false;
            if (o != null)
            {
                fullBackup = (bool)o;
            }
            return String.Format(Language.BackupType, fullBackup ? Language.BackupTypeFull : Language.BackupTypePartial);
        }

        /// <summary>
        /// Every converter here is one-way; binding a value back throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object o, System.Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class BackupCategoriesConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Shows loading text or no-categories text for those two load states; every other state,
        /// and null, gives null, so no text is shown.
        /// </summary>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            String result = null;
            if(o != null)
            {
                BackupLoadState loadState = (BackupLoadState)o;
                if(loadState == BackupLoadState.LOADING)
                {
                    result = Language.BackupLoadCategories;
                }
                else if (loadState == BackupLoadState.NO_DATA)
                {
                    result = Language.BackupLoadNoCategories;
                }
            }

            return result;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class RestoreAllInfoConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Inserts a formatted size into the RestoreAll text. A null value passes a null argument
        /// to String.Format, which renders as an empty placeholder. The value must be a boxed
        /// ulong, or the unboxing cast throws.
        /// </summary>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            ulong total = 0;
            String totalInfo = null;
            if (o != null)
            {
                total = (ulong)o;
                totalInfo = SizeConverter.ToFileSizeEx(total);
            }
            return String.Format(Language.RestoreAll, totalInfo);
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class CategorySizeConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Formats a boxed ulong byte size through SizeConverter and returns null for null. Other
        /// numeric types, such as a boxed int, throw InvalidCastException on the unbox.
        /// </summary>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            String result = null;
            if (o != null)
            {
                ulong size = (ulong)o;
                result = SizeConverter.ToFileSizeEx(size);
            }

            return result;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ShowLegacyBackupFileConverter : IMultiValueConverter
    {
        #region IMultiValueConverter implementation

        /// <summary>
        /// values[0] is the full-backup flag and values[1] the legacy flag, each defaulting to
        /// false when null. The result is collapsed only for a full backup that is not legacy and
        /// visible otherwise. values[1] is read only when the backup is full.
        /// </summary>
        public object Convert(Object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool fullBackup = false;
            if (values[0] != null)
            {
                fullBackup = (bool)values[0];
            }

            if (!fullBackup)
            {
                return Visibility.Visible;
            }

            bool legacy = false;
            if (values[1] != null)
            {
                legacy = (bool)values[1];
            }

            return legacy ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class SwitchBackupOptionsCategoriesLabelConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Gives the customize text when categories are loaded and the no-categories text when
        /// there is no data; other states, and null, give null.
        /// </summary>
        public object Convert(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            String result = null;
            if (o != null)
            {
                BackupLoadState loadState = (BackupLoadState)o;
                if (loadState == BackupLoadState.LOADED)
                {
                    result = Language.TransferCustomizeDescription;
                }
                else if (loadState == BackupLoadState.NO_DATA)
                {
                    result = Language.BackupLoadNoCategories;
                }
            }

            return result;
        }

        public object ConvertBack(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Parameterless callback type for a change to a select-all choice.
    /// </summary>
    public delegate void SelectAllChanged();
}
