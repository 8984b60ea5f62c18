/*
 * Picks lists from an FSDS library, and file items from a list, for a device capability. Each
 * public method pairs a private filter delegate with a lazy yield loop that applies it. A list
 * counts as supported when any of its file types is a supported extension; an item counts as
 * supported when its last known status is Managed or Unmanaged. Every public method catches
 * DriveNotReadyException and returns what it holds, so a drive going away gives a short or empty
 * result instead of an exception.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    internal static class FsdsFilteredFileItems
    {
        internal delegate bool ListFilter(DeviceCapability capability, IFsdsList list);
        internal delegate bool FileItemFilter(DeviceCapability capability, IFsdsFileItem fileItem);

        internal static IList<IFsdsList> GetAllLists(IFsdsLibrary library, DeviceCapability capability)
        {
            IList<IFsdsList> lists = new List<IFsdsList>();
            
            try
            {
                if (library != null)
                {
                    // The AllLists filter passes only FsdsList instances, so this cast always
                    // succeeds, and each list's IsSupported flag is recomputed rather than left as
                    // it was.
                    foreach (FsdsList list in GetFilteredLists(AllLists, library, capability))
                    {
                        list.IsSupported = IsListSupported(capability, list);
                        lists.Add(list);
                    }
                }
            }
            catch (DriveNotReadyException)
            {

            }

            // Because the filter runs lazily inside the loop, lists added before a
            // DriveNotReadyException are still returned.
            return lists;
        }

        internal static IList<IFsdsList> GetSupportedLists(IFsdsLibrary library, DeviceCapability capability)
        {
            IList<IFsdsList> lists = new List<IFsdsList>();
            
            try
            {
                if (library != null)
                {
                    foreach (IFsdsList list in GetFilteredLists(OnlySupportedLists, library, capability))
                    {
                        // OnlySupportedLists already ran IsListSupported, so the flag is set to
                        // true without rechecking.
                        list.IsSupported = true;
                        lists.Add(list);
                    }
                }
            }
            catch (DriveNotReadyException)
            {
                
            }

            return lists;

        }

        internal static IList<IFsdsFileItem> GetAllFileItems(IFsdsList list, DeviceCapability capability)
        {
            IList<IFsdsFileItem> items = new List<IFsdsFileItem>();
            
            try
            {
                if (list != null)
                {
                    IEnumerable<IFsdsFileItem> enumItems = GetFilteredFileItems(AllFileItems, list, capability);
                    foreach(IFsdsFileItem item in enumItems)
                    {
                        items.Add(item);
                    }
                }

            }
            catch (DriveNotReadyException)
            {  
            }

            return items;
        }

        internal static IList<IFsdsFileItem> GetSupportedFileItems(IFsdsList list, DeviceCapability capability)
        {
            IList<IFsdsFileItem> items = new List<IFsdsFileItem>();

            try
            {
                // A missing list gives an empty result without its items being enumerated.
                if (list != null && !list.IsMissing)
                {
                    // The new list is built in one step, so a DriveNotReadyException partway
                    // through leaves the empty list. GetAllFileItems differs here: it keeps the
                    // items added before the exception.
                    items = new List<IFsdsFileItem>(GetFilteredFileItems(OnlySupportedFileItems, list, capability));
                }
            }
            catch (DriveNotReadyException)
            {
                
            }
            
            return items;
        }

        internal static bool IsListSupported(DeviceCapability capability, IFsdsList list)
        {
            try
            {
                // Reading the file types may throw DriveNotReadyException, which counts as
                // unsupported.
                return AreFileTypesSupported(capability, list.FileTypes);
            }
            catch (DriveNotReadyException)
            {
                
            }

            return false;
        }

        private static bool AllLists(DeviceCapability capability, IFsdsList list)
        {
            // Any non-null list that is not the concrete FsdsList type is skipped.
            if (list != null && list is FsdsList)
            {
                return true;
            }

            return false;
        }

        private static bool OnlySupportedLists(DeviceCapability capability, IFsdsList list)
        {
            if (list != null && IsListSupported(capability, list))
            {
                return true;
            }

            return false;
        }

        private static bool OnlySupportedFileItems(DeviceCapability capability, IFsdsFileItem fileItem)
        {
            // The capability is not consulted here; the item's last known status alone decides.
            return fileItem.LastKnownStatus == MediaItemStatus.Managed ||
                   fileItem.LastKnownStatus == MediaItemStatus.Unmanaged;
        }

        private static bool AllFileItems(DeviceCapability capability, IFsdsFileItem fileItem)
        {
            // Only null entries are dropped.
            return (fileItem != null);
        }

        /// <summary>
        /// As an iterator, nothing runs until the caller enumerates, so exceptions from
        /// library.Lists or from the filter surface inside the caller's foreach.
        /// </summary>
        private static IEnumerable<IFsdsList> GetFilteredLists(ListFilter filter, IFsdsLibrary library, DeviceCapability capability)
        {
            foreach (IFsdsList list in library.Lists)
            {
                if (filter(capability, list))
                {
                    yield return list;
                }
            }
        }

        private static IEnumerable<IFsdsFileItem> GetFilteredFileItems(FileItemFilter filter, IFsdsList list, DeviceCapability capability)
        {
            foreach (IFsdsFileItem fileItem in list.Items)
            {
                if (filter(capability, fileItem))
                {
                    yield return fileItem;
                }
            }
        }

        private static bool AreFileTypesSupported(DeviceCapability capability, IEnumerable<string> fileTypes)
        {
            foreach (string fileType in fileTypes)
            {
                // Returns true on the first supported type; an empty type list gives false.
                if (capability.IsSupportedFsdsExtension(fileType) == MediaItemStatusDestination.Supported)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
