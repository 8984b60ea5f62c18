using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Manage Shell Icons for Files and Directories
    /// </summary>
    public class ShellIconManager
    {
        private readonly ShellIconAndFileTypeExtractor _shellIconAndFileTypeExtractor;

        /// <summary>
        /// Cached icons 
        /// Outer Key = Icon key, e.g. 'FOLDER' or 'PDF' etc.
        /// Inner Key = Key from IconSize enum (e.g. Large, Small etc.)
        /// Inner Key Value = IconSelected i.e. has it been selected or not
        /// Inner Key Value Value = The icon ready for use when displaying to end user
        /// </summary>
        private IDictionary<string, IDictionary<IconSize, IDictionary<SelectedState, BitmapSource>>> _icons = new Dictionary<string, IDictionary<IconSize, IDictionary<SelectedState, BitmapSource>>>();

        /// <summary>
        /// This class is created and injected into the required DTO's
        /// </summary>
        public ShellIconManager()
        {
            // Each manager owns its own extractor and cache, so separate instances do not share
            // icons.
            _shellIconAndFileTypeExtractor = new ShellIconAndFileTypeExtractor();
        }

        /// <summary>
        /// Get the Bitmap for a specific file type have selected state, size and file type specified
        /// </summary>
        /// <param name="filePath">
        /// File Path to use for selecting the bitmap
        /// </param>
        /// <param name="iconType">
        /// File or Folder icon type - this rarely changes (except when working with cds and network files and folders)
        /// </param>
        /// <param name="iconSize">
        /// Size of icon required
        /// </param>
        /// <param name="iconState">
        /// Has the icon been selected or not
        /// </param>
        /// <returns>
        /// The icon to display, e.g. the 'Folder', 'Sales Document', 'User's Photo' etc.
        /// </returns>
        public BitmapSource GetBitmapSource(IFilePath filePath, IconType iconType, IconSize iconSize, SelectedState iconState)
        {
            // Icons are cached by upper-cased extension, so every file with one extension shares
            // an icon regardless of its own name.
            string fileExtension = filePath.FileExtension.ToUpperInvariant();

            return GetBitmapSource(filePath, iconType, iconSize, iconState, fileExtension);
        }

        /// <summary>
        /// Get the Bitmap for a specific file type have selected state, size and file type specified
        /// </summary>
        /// <param name="folderPath">
        /// Folder Pathto use for selecting the bitmap
        /// </param>
        /// <param name="iconType">
        /// File or Folder icon type - this rarely changes (except when working with cds and network files and folders)
        /// </param>
        /// <param name="iconSize">
        /// Size of icon required
        /// </param>
        /// <param name="iconState">
        /// Has the icon been selected or not
        /// </param>
        /// <returns>
        /// The icon to display, e.g. the 'Folder', 'Sales Document', 'User's Photo' etc.
        /// </returns>
        public BitmapSource GetBitmapSource(IFolderPath folderPath, IconType iconType, IconSize iconSize, SelectedState iconState)
        {
            // All folders share one cache key, so per-folder icons are never fetched.
            string fileExtension = "FOLDER";

            return GetBitmapSource(folderPath, iconType, iconSize, iconState, fileExtension);
        }

        /// <summary>
        /// Get the Bitmap for a specific file type have selected state, size and file type specified
        /// </summary>
        /// <param name="path">
        /// File Path or Folder Path
        /// </param>
        /// <param name="iconType">
        /// File or Folder icon type - this rarely changes (except when working with cds and network files and folders)
        /// </param>
        /// <param name="iconSize">
        /// Size of icon required
        /// </param>
        /// <param name="iconState">
        /// Has the icon been selected or not
        /// </param>
        /// <param name="iconKeyName">
        /// Name of the icon stored in the cache
        /// </param>
        /// <returns>
        /// The icon to display, e.g. the 'Folder', 'Sales Document', 'User's Photo' etc.
        /// </returns>
        private BitmapSource GetBitmapSource<T>(T path, IconType iconType, IconSize iconSize, SelectedState iconState, string iconKeyName) where T : IFullPath
        {
            // 1. Check dictionary - if in there return from here
            IDictionary<IconSize, IDictionary<SelectedState, BitmapSource>> iconSizeCache;

            // Cache is three levels deep: key, then size, then selected state; missing levels are
            // created on demand.
            if (!_icons.TryGetValue(iconKeyName, out iconSizeCache))
            {
                iconSizeCache = new Dictionary<IconSize, IDictionary<SelectedState, BitmapSource>>();
                _icons.Add(iconKeyName, iconSizeCache);
            }

            BitmapSource bitmapSource;

            // At this point we have an IconSize cache to query
            IDictionary<SelectedState, BitmapSource> selectedStateCache;

            if (!iconSizeCache.TryGetValue(iconSize, out selectedStateCache))
            {
                selectedStateCache = new Dictionary<SelectedState, BitmapSource>();
                iconSizeCache.Add(iconSize, selectedStateCache);
            }

            // Both states are filled together, so if either is present the other is too.
            if (selectedStateCache.ContainsKey(iconState))
            {
                return selectedStateCache[iconState];
            }

            // At this point no entry exists in the cache based on hash and the IconSelectedState and icon size and type

            // 2. Get the Icon from the ShellIcon API
            bitmapSource = _shellIconAndFileTypeExtractor.ExtractIcon(path, iconType, iconSize);
            // Both selected and unselected icons are fetched on the first miss, so a later request
            // for the other state costs no shell call.
            selectedStateCache.Add(SelectedState.Unselected, bitmapSource);

            bitmapSource = _shellIconAndFileTypeExtractor.ExtractSelectedIcon(path, iconType, iconSize);
            selectedStateCache.Add(SelectedState.Selected, bitmapSource);

            // iconState is assumed to be Selected or Unselected; any other value would miss and
            // throw.
            return selectedStateCache[iconState];
        }
    }
}
