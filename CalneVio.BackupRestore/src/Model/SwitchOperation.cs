using CalneVio.BackupRestore.ViewModel;
using CalneVio.Services.Device.BackupRestore;
using System;
using System.Collections.Generic;
using CalneVio.Services.Device;
using System.Windows;

namespace CalneVio.BackupRestore.Model
{
    /// <summary>
    /// Decides which categories can move from one device to another during a switch, and selects
    /// the databases and sizes for a backup.
    /// </summary>
    public class SwitchOperation
    {

        /// <summary>
        /// Result of merging two devices' category lists: the selectable categories, the reasons
        /// others were left out, and whether anything is selectable at all.
        /// </summary>
        public class SwitchInfo
        {
            public BackupCategoryListViewModel CategoryList;
            public CategoryErrorList Errors;
            public bool HasSelectableCategories;

            public SwitchInfo()
            {
                CategoryList = new BackupCategoryListViewModel();
                Errors = new CategoryErrorList();
            }
        }

        public class SwitchCategoryList
        {
            public List<IDeviceDatabaseInformation> Categories;
            public ulong TotalSize;
        }

        /// <summary>
        /// Returns null when the category can be transferred, otherwise the first reason it cannot.
        /// The checks run in a fixed order, so a category that fails several of them reports only
        /// the earliest failure. With ignoreAllErrors set, only the presence check on the
        /// destination is made.
        /// </summary>
        public static CategoryError CompareCategories(string destDeviceOsVersionString, string sourceDeviceOsVersionString, IDatabaseInformation backupSelectedCategory, IDeviceDatabaseList destinationDeviceCategories, bool ignoreAllErrors = false)
        {
            // A missing destination list is reported the same way as a category absent from the
            // destination.
            if (destinationDeviceCategories == null)
            {
                return new CategoryError(CategoryState.NOT_ON_SOURCE);
            }
            IDeviceDatabaseInformation value;

            // This check is never skipped, because the indexer further down would fail for a name
            // that is not in the list.
            if (!destinationDeviceCategories.ContainsKey(backupSelectedCategory.Name))
            { // if not on the destination device, and we're backing up a workspace, it means we will skip that workspace
                if (backupSelectedCategory.PerimeterType == CategoryPerimeterType.WORKSPACE)
                {
                    return new CategoryError(ExtendedCategoryError.NoWorkspaceDestination);
                }
                else
                    return new CategoryError(CategoryState.NOT_ON_SOURCE);
            }

            if (!ignoreAllErrors)
            {
                // This is checked before the destination entry is read, so an invalid source state
                // is reported ahead of any destination problem.
                if (backupSelectedCategory.State == CategoryState.INVALID)
                { // if state is invalid on source, it means either no BBID or state is 'filtered out'   
                    return new CategoryError(ExtendedCategoryError.NoBbidOnSource);
                }

                value = destinationDeviceCategories[backupSelectedCategory.Name];

                if (value.State == CategoryState.NOT_SET)
                { // device has it, but it has no state - we assume it's state is such that we don't want it as a choice
                    return new CategoryError(CategoryState.NOT_SET);
                }

                // Only the first entry is tested for emptiness. A list whose first key id is empty
                // falls through to the branches below, even if later entries are set.
                if (value.KeyIdList != null && value.KeyIdList.Count > 0 && !string.IsNullOrEmpty(value.KeyIdList[0])) // but we have keyid values
                {
                    if (string.IsNullOrEmpty(value.KeyId)) // but the device has no keyid - a serious error
                    {
                        if (value.PerimeterType == CategoryPerimeterType.WORKSPACE)
                        {
                            return new CategoryError(ExtendedCategoryError.NoWorkspaceDestination);
                        }
                        else
                        {
                            return new CategoryError(ExtendedCategoryError.NoBbidOnDestination);
                        }
                    }
                    else // but the keyid the device has doesn't match any of the keyids we have                    
                    {
                        bool keyIdOK = false;
                        foreach (string keyid in value.KeyIdList)
                        {
                            // A source with an empty KeyId never matches, even if the device lists
                            // an empty key id.
                            if (!string.IsNullOrEmpty(backupSelectedCategory.KeyId) && keyid == backupSelectedCategory.KeyId)
                            {
                                keyIdOK = true;
                                break;
                            }
                        }
                        if (!keyIdOK)
                        {
                            if (value.PerimeterType == CategoryPerimeterType.WORKSPACE)
                            {
                                return new CategoryError(ExtendedCategoryError.WorkspaceMismatch);
                            }
                            else
                            {
                                return new CategoryError(CategoryState.NO_SERVICES);
                            }
                        }
                    }
                }
                else if (backupSelectedCategory.KeyId != null)
                { // no keyid at device, yet we have one on our side - another serious error (unlikely)
                    if (value.PerimeterType == CategoryPerimeterType.WORKSPACE)
                    {
                        return new CategoryError(ExtendedCategoryError.NoWorkspaceDestination);
                    }
                    else
                    {
                        return new CategoryError(ExtendedCategoryError.NoBbidOnDestination);
                    }
                }
                else // a strange, but valid combo -  we have no keyid, yet the device has no keyid either  
                {
                    if (value.PerimeterType == CategoryPerimeterType.WORKSPACE)
                    {
                        return new CategoryError(ExtendedCategoryError.NoWorkspaceSource);
                    }
                    else
                    {
                        return new CategoryError(ExtendedCategoryError.NoBbidOnSource);
                    }
                }

                // to be sure there's no way these two can have differing values. 
                // Should be able to assume source device OS is lower or equal to destination at this point, because checked during device selection
                if (backupSelectedCategory.Name == "settings" || backupSelectedCategory.Name == "esettings")
                {
                    Version destDeviceOsVersion;
                    Version sourceDeviceOsVersion;
                    try
                    {
                        // If either version string is blank, the comparison is skipped and the
                        // category is allowed.
                        if (!string.IsNullOrWhiteSpace(destDeviceOsVersionString) && !string.IsNullOrWhiteSpace(sourceDeviceOsVersionString))
                        {
                            destDeviceOsVersion = new Version(destDeviceOsVersionString);
                            sourceDeviceOsVersion = new Version(sourceDeviceOsVersionString);
                            if (destDeviceOsVersion < sourceDeviceOsVersion)
                            {
                                return new CategoryError(CategoryState.SETTINGS_WRONG_VERSION);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogService.Logger.Warn("Failed to parse version '" + destDeviceOsVersionString + "', '" + sourceDeviceOsVersionString + "'");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the list the destination shows as a preview of what it will receive. Only
        /// DATABASE categories are considered, and the returned list is sorted.
        /// </summary>
        public static SwitchInfo ComputeMergedCategoryList(string sourceOsVersion, string destOsVersion, DeviceCategoryList sourceCategoryList, DeviceCategoryList destinationCategoryList, bool devicesArePlaybook)
        {
            SwitchInfo ret = new SwitchInfo();

            // With no destination list, the empty result is returned and HasSelectableCategories
            // stays false.
            if (destinationCategoryList == null) {
                return ret;
            }

            // Note: we use the source device list for the display because we're transferring the source device categories
            // This whole thing is so the destination device can display a 'preview' of what it will be getting, and skip categories that it doesn't have specified
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(
                        () =>
                        {
                            ret.HasSelectableCategories = false;

                            foreach (var item in sourceCategoryList.RawList)
                            {
                                if (item.Value.Type == CategoryType.DATABASE)
                                {
                                    // Workspace categories are let through even when the
                                    // destination lacks them, so CompareCategories can report
                                    // NoWorkspaceDestination instead of silently dropping them.
                                    if (destinationCategoryList.RawList.ContainsKey(item.Value.Name) || item.Value.PerimeterType == CategoryPerimeterType.WORKSPACE)
                                    {
                                        if (devicesArePlaybook)
                                        { // playbooks doesn't check category transfer compatibility, except perhaps version
                                            ret.HasSelectableCategories = true;
                                            ret.CategoryList.AddItem(item.Value, false);
                                        }
                                        else
                                        {
                                            // The argument order is destination version first,
                                            // then source version, matching the CompareCategories
                                            // parameters.
                                            CategoryError err = SwitchOperation.CompareCategories(destOsVersion, sourceOsVersion, item.Value, destinationCategoryList.RawListConcrete);

                                            if (err != null)
                                            {
                                                ret.Errors.AddError(err, item.Value.DisplayName);
                                            }
                                            else
                                            {
                                                ret.HasSelectableCategories = true;
                                                ret.CategoryList.AddItem(item.Value, false);
                                            }
                                        }
                                    }
                                    // do not add this one to the select list if it's not on the target device, it's only here so we can verify support on the application side
                                }
                            }

                            // Errors are formatted once, after every category has been examined.
                            ret.Errors.FormatErrors(ErrorFormatContext.Switch);

                        }));

            ret.CategoryList.Sort();

            return ret;
        }

        /// <summary>
        /// search the database list for the chosen categories and return those databases with their total size
        /// </summary>
        /// <param name="databases">databases on the device</param>
        /// <param name="selectedCategories">list of categories for backup, or null for all</param>
        /// <returns> SwitchCategoryList than includes List of database and total size</returns>
        public static SwitchCategoryList GetDatabasesForBackup(IDeviceDatabaseList databases, List<string> selectedCategories)
        {
            List<IDeviceDatabaseInformation> dbList = new List<IDeviceDatabaseInformation>();
            SwitchCategoryList switchCategoryList = new SwitchCategoryList();
            switchCategoryList.Categories = dbList;

            // A null selection means select all. Only DATABASE entries in the SET state are taken,
            // and anything else is only logged.
            if (selectedCategories == null)
            {   // when all databases should be backed up, we use Select All button
                foreach (KeyValuePair<string, IDeviceDatabaseInformation> entry in databases)
                {
                    if (entry.Value.Type == Services.Device.BackupRestore.CategoryType.DATABASE)
                    {
                        if (entry.Value.State == CalneVio.Services.Device.BackupRestore.CategoryState.SET)
                        {
                            dbList.Add(entry.Value);
                            switchCategoryList.TotalSize = switchCategoryList.TotalSize + entry.Value.Size;
                        }
                        else
                        {
                            LogService.Logger.InfoFormat("Select category all - the category ({0}) state is {1}.",
                                entry.Key, entry.Value.State);
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, IDeviceDatabaseInformation> entry in databases)
                {
                    // Names are matched exactly against the selection.
                    if (selectedCategories.Contains(entry.Value.Name))
                    {
                        dbList.Add(entry.Value);
                        switchCategoryList.TotalSize = switchCategoryList.TotalSize + entry.Value.Size;
                    }
                    else if (entry.Value.SubCategoryList != null && entry.Value.SubCategoryList.Count > 0)
                    {  //entry.Key is not selected for switch but it may contain sub categories

                        // This mutates the device's own entry: its SubCategoryList is trimmed to
                        // the selected subcategories. Calling this again with a narrower selection
                        // therefore loses the unselected ones for good.
                        List<ISubCategory> subListCopy = new List<ISubCategory>(entry.Value.SubCategoryList);
                        entry.Value.SubCategoryList.Clear();
                        foreach (ISubCategory subcategory in subListCopy)
                        {
                            // Subcategories are selected by the parent name joined to the
                            // PackageId, with no separator in between.
                            if (selectedCategories.Contains(entry.Value.Name + subcategory.PackageId))
                            {
                                entry.Value.SubCategoryList.Add(subcategory);
                                switchCategoryList.TotalSize = switchCategoryList.TotalSize + subcategory.Size;
                            }
                        }
                        // The parent's own Size is not added here. Only the sizes of the selected
                        // subcategories count toward the total.
                        if (entry.Value.SubCategoryList.Count > 0)
                        {
                            //some subcategories for this category were selected
                            dbList.Add(entry.Value);
                        }
                    }
                }
            }

            return switchCategoryList;
        }
    }
}
