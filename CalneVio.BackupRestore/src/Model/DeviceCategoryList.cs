/*
 * Puts either a live device's database list or a backup file's database list into one dictionary
 * of IDatabaseInformation under the source's keys. It then sorts all subcategories into
 * application binaries and other packages. Both constructors fill RawList and then call
 * BuildSubCategoryLists, which sets ApplicationBinaryCache, SubCategoryList and InstalledAppList
 * together.
 */
using System.Collections.Generic;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.BackupRestore.Resources;
using System;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.Model
{
    public class DeviceCategoryList
    {
        public Dictionary<String, IDatabaseInformation> RawList { get; private set; }
        /// <summary>
        /// Holds the source list passed to the constructor, typed dynamic because it may be either
        /// of the two list types.
        /// </summary>
        public dynamic RawListConcrete { get; private set;}
        public Dictionary<String, ISubCategory> ApplicationBinaryCache {get; private set;}
        public Dictionary<String, ISubCategory> SubCategoryList { get; private set; }
        public IInstalledAppList InstalledAppList { get; private set; }

        public DeviceCategoryList(Services.Device.BackupRestore.IDeviceDatabaseList rawList, Services.Device.BackupRestore.IInstalledAppList installedAppList)
        {
            RawListConcrete = rawList;
            RawList = new Dictionary<string, IDatabaseInformation>();

            // With a null list, RawList stays empty and the subcategory dictionaries and
            // InstalledAppList stay null. HaveApplicationBinaries reports that case as false.
            if (rawList != null)
            {
                foreach (KeyValuePair<String, Services.Device.BackupRestore.IDeviceDatabaseInformation> dbInfo in rawList)
                {
                    RawList[dbInfo.Key] = dbInfo.Value as IDatabaseInformation;
                }
                BuildSubCategoryLists(RawList, installedAppList);
            }
        }

        public DeviceCategoryList(Services.Device.BackupRestore.IBackupDatabaseList rawList)
        {
            RawListConcrete = rawList;
            RawList = new Dictionary<string, IDatabaseInformation>();
            if (rawList != null)
            {
                foreach (KeyValuePair<String, Services.Device.BackupRestore.IBackupDatabaseInformation> dbInfo in rawList)
                {
                    RawList[dbInfo.Key] = dbInfo.Value as IDatabaseInformation;
                }
                // A backup list comes with no installed application list, so InstalledAppList ends
                // up null.
                BuildSubCategoryLists(RawList);

            }        
        }

        public Boolean HaveApplicationBinaries {
            get
            {
                return ApplicationBinaryCache != null && ApplicationBinaryCache.Count > 0;
            }   
        }

        /// <summary>
        /// Keys are the category Name followed directly by PackageId, so category Media with
        /// package 42 gives Media42. Only the exact, case-sensitive types "data" and "system" go to
        /// SubCategoryList. Any other type, including null, counts as an application binary. A
        /// duplicate key makes Dictionary.Add throw ArgumentException, which is logged and leaves
        /// the first entry in place.
        /// </summary>
        private void BuildSubCategoryLists(Dictionary<String, IDatabaseInformation> rawList, Services.Device.BackupRestore.IInstalledAppList installedAppList=null)
        {
            Dictionary<String, ISubCategory> appBinaries = new Dictionary<String, ISubCategory>();
            Dictionary<String, ISubCategory> otherPackages = new Dictionary<String, ISubCategory>();

            foreach (KeyValuePair<String, IDatabaseInformation> categoryInfo in rawList)
            {
                if (categoryInfo.Value.SubCategoryList != null && categoryInfo.Value.SubCategoryList.Count > 0)
                {
                    foreach (ISubCategory subCategory in categoryInfo.Value.SubCategoryList)
                    {
                        try
                        {
                            if (subCategory.Type == "data" || 
                                subCategory.Type == "system")
                            {
                                otherPackages.Add(categoryInfo.Value.Name + subCategory.PackageId, subCategory);
                            }
                            else
                            {
                                appBinaries.Add(categoryInfo.Value.Name + subCategory.PackageId, subCategory);
                            }
                        }
                        catch (ArgumentException)
                        {
                            LogService.Logger.Error("Faield to add package to list, possible duplicate key. PackageId: " + (subCategory.PackageId ?? "") + ", Type: " + (subCategory.Type ?? "") + ", name: " + (subCategory.Name ?? ""));
                        }
                    }
                }
            }

            ApplicationBinaryCache = appBinaries;
            SubCategoryList = otherPackages;
            InstalledAppList = installedAppList;
        }

    }
}
