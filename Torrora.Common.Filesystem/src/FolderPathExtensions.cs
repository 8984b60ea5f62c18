using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
  /// <summary>
  /// Extension methods for IFolderPath and Environment.SpecialFolder. Most return null or nothing
  /// when the path is not an IFileSystemObject.
  /// </summary>
  public static class FolderPathExtensions
  {
    #region FileSystemWatcher

    /// <summary>
    /// Use this method to start watching a folder for changes using a FileSystemWatcher. On Windows, this field relies on the ReadDirectoryChangesW Win32 function.
    /// </summary>
    /// <param name="folderPath">This extension method is called on an IFolderPath to find a rootfolderpath on which to set the fileWatcher</param>
    /// <param name="includeSubfolders">True to include subfolders, false otherwise</param>
    /// <param name="pattern">This pattern can be empty if all files are watched in the folder specified. Using a pattern to narrow down the folder watching is recommended.</param>
    /// <returns>FileSystemWatcher instance to manage watching events which must be started in the watching thread using BeginInit()/EndInit().</returns>
    public static FileSystemWatcher WatchFolder(this IFolderPath folderPath, bool includeSubfolders, string pattern)
    {
      // Null is returned, not an exception, when the path or its file system does not support
      // watching, so callers must check the result.
      IFileSystemObject fileSystemObject = folderPath as IFileSystemObject;
      if (fileSystemObject == null)
        return null;

      IWatchableFileSystem watchableFileSystem = fileSystemObject.FileSystem as IWatchableFileSystem;
      if (watchableFileSystem == null)
        return null;

      return watchableFileSystem.WatchFolder(folderPath.OriginalPath, includeSubfolders, pattern);
    }

    public static FileSystemWatcher WatchFolder(this IFolderPath folderPath)
    {
      return folderPath.WatchFolder(false, null);
    }

    public static FileSystemWatcher WatchFolder(this IFolderPath folderPath, bool includeSubFolders)
    {
      return folderPath.WatchFolder(includeSubFolders, null);
    }

    #endregion

    /// <summary>
    /// Convenience method for creating a folder path from a SpecialFolder including relative subfolder paths.
    /// </summary>
    public static IFolderPath Combine(this Environment.SpecialFolder specialFolder,
      params string[] relativePathsToSubfolder)
    {
      try
      {
        // An empty path from Environment.GetFolderPath, for example a folder that does not exist
        // on this system, is turned into null here.
        var folderPath = FolderPathExtensions.FromSpecialFolder(specialFolder);
        return folderPath.Combine<IFolderPath>(relativePathsToSubfolder);
      }
      catch (DirectoryNotFoundException)
      {
        return null;
      }
    }

    /// <summary>
    /// Wraps up the retrieval of a SpecialFolder into a single call.
    /// </summary>
    public static IFolderPath ToFolderPath(this Environment.SpecialFolder specialFolder)
    {
      return Combine(specialFolder);
    }

    /// <summary>
    /// Wraps up the retrieval of a SpecialFolder into a single call. 
    /// Any unspecified SpecialFolder will resort to a fall back location which guarantees a valid path.
    /// </summary>
    public static IFolderPath ToFolderPathWithFallback(this Environment.SpecialFolder specialFolder, string fallbackName)
    {
      var path = Combine(specialFolder);
      if (path == null)
      {
        // Fallback order: a folder named fallbackName at the root of the system volume, then
        // C:\Temp\fallbackName. Both are created if missing.
        var systempath = ToFolderPath(Environment.SpecialFolder.System);
        if (systempath != null)
        {
          // The first fallback is created in the root of the system folder's volume, e.g. C:\ when
          // the system folder is on C:.
          var rootpath = systempath.Volume.RootFolder.Combine<IFolderPath>(fallbackName);
          rootpath.EnsureExists();
          return rootpath;
        }

        var tmppath = new FolderPath(@"C:\Temp\" + fallbackName);
        tmppath.EnsureExists();
        return tmppath;
      }
      return path;
    }

    /// <summary>
    /// Extension method that gets only the top-level files of the current folder.
    /// </summary>
    public static IEnumerable<IFilePath> GetChildFiles(this IFolderPath folderPath)
    {
      return folderPath.GetChildren<IFilePath>(false);
    }

    /// <summary>
    /// Extension method that gets only the top-level folders of the current folder.
    /// </summary>
    public static IEnumerable<IFolderPath> GetChildFolders(this IFolderPath folderPath)
    {
      return folderPath.GetChildren<IFolderPath>(false);
    }

    /// <summary>
    /// Extension method that gets all top-level files and folders of the current folder.
    /// </summary>
    public static IEnumerable<IFullPath> GetAllChildren(this IFolderPath folderPath)
    {
      return folderPath.GetChildren<IFullPath>(false);
    }

    public static Predicate<T> GetPatternMatchPredicate<T>(IEnumerable<string> patterns) where T : IFullPath
    {
      Validate.ParamNotNull(patterns, "patterns");
      return arg => ((IFileSystemObject) arg).FileSystem.IsPathMatchesPatterns(arg.OriginalPath, patterns);
    }

    public static Predicate<T> GetAttributeMatchPredicate<T>(FileAttributes[] attributes) where T : IFullPath
    {
      Validate.ParamNotNull(attributes, "attributes");
      return arg =>
        {
          if (attributes.Length == 0)
            return true;
          var searchAttributes = GetCombinedAttribute(attributes);
          // When every bit is set there is nothing to exclude, so every path matches.
          if (~searchAttributes == 0)
            return true;
          var searchAttributesFiltered = searchAttributes;
          var pathAttributes = arg.GetPathAttributes();
          var pathAttributesFiltered = pathAttributes;
          // The predicate holds only when all of the path's attributes lie within the allowed
          // mask. Callers pass the complement of the attributes to exclude, so any excluded flag
          // on a path rejects it.
          return (searchAttributesFiltered & pathAttributes) == pathAttributesFiltered;
        };
    }

    /// <summary>
    /// Gets the child files in the current folder.
    /// </summary>
    /// <param name="recursiveSearch">true if child folders should be recursed, false otherwise.</param>
    /// <param name="filterAttributes">An array of attributes to filter out matching search results</param>
    public static IEnumerable<IFilePath> GetChildFiles(this IFolderPath folderPath, bool recursiveSearch,
                                                       IEnumerable<string> patterns, FileAttributes[] filterAttributes)
    {
      // Inverse filter attributes - we want files which do not contain any of these attributes.
      var filterAttribute = (FileAttributes) ~GetCombinedAttribute(filterAttributes);
      foreach (
        var file in
          folderPath.GetChildren<IFilePath>(recursiveSearch,
                                            GetPatternMatchPredicate<IFilePath>(patterns),
                                            GetAttributeMatchPredicate<IFilePath>(new[] {filterAttribute})))
      {
        yield return file;
      }
    }

    /// <summary>
    /// Gets the child folders in the current folder. It does not recurse subfolders.
    /// </summary>
    public static IEnumerable<IFolderPath> GetChildFolders(this IFolderPath folderPath, string pattern)
    {
      Validate.ParamNotNullOrEmpty(pattern, "pattern");
      foreach (var childFolderPath in folderPath.GetChildren<IFolderPath>(false, GetPatternMatchPredicate<IFolderPath>(new[]{pattern})))
        yield return childFolderPath;
    }

    /// <summary>
    /// Gets the child files in the current folder filtered by extensions with system/hidden files filtered out.
    /// </summary>
    /// <param name="includeSubfolders">true if child folders should be recursed, false otherwise.</param>
    public static IEnumerable<IFilePath> GetChildFilesWithExtensionsFilterSystemFiles(this IFolderPath folderPath,
      bool includeSubfolders, IEnumerable<string> extensions)
    {
      var fileSystemObject = folderPath as IFileSystemObject;
      if (fileSystemObject == null)
        yield break;

      // System and hidden files are filtered out only on fixed volumes. On other volumes the mask
      // becomes all bits and every file passes.
      var searchAttributes = folderPath.Volume.IsFixed()
        ? new[] {FileAttributes.System, FileAttributes.Hidden}
        : new FileAttributes[] {};
      // Inverse filter attributes - we want files which do not contain any of these attributes.
      var filterAttribute = (FileAttributes) ~GetCombinedAttribute(searchAttributes);

      // Deferred query, so GetExtensionMatchPattern runs once for each extension on every
      // enumeration.
      var regexPatterns = extensions.Select(extension => fileSystemObject.FileSystem.GetExtensionMatchPattern(extension));
      foreach (var file in
        folderPath.GetChildren<IFilePath>(includeSubfolders,
                                            GetAttributeMatchPredicate<IFilePath>(new[] {filterAttribute}),
                                            GetPatternMatchPredicate<IFilePath>(regexPatterns)))
      {
        yield return file;
      }
    }

    /// <summary>
    /// Gets the child files in the current folder filtered by extensions.
    /// </summary>
    /// <param name="recursiveSearch">true if child folders should be recursed, false otherwise.</param>
    public static IEnumerable<IFilePath> GetChildFilesWithExtensions(this IFolderPath folderPath, bool recursiveSearch,
      IEnumerable<string> extensions)
    {
      var fileSystemObject = folderPath as IFileSystemObject;
      if (fileSystemObject == null)
        yield break;

      var regexPatterns = extensions.Select(extension => fileSystemObject.FileSystem.GetExtensionMatchPattern(extension));

      foreach (var file in folderPath.GetChildren<IFilePath>(recursiveSearch, GetPatternMatchPredicate<IFilePath>(regexPatterns)))
      {
        yield return file;
      }
    }

    public static IEnumerable<IFilePath> GetChildFilesWithExtensions(this IFolderPath folderPath,
      IEnumerable<string> extensions)
    {
      return folderPath.GetChildFilesWithExtensions(false, extensions);
    }

    public static IEnumerable<IFilePath> GetChildFilesWithExtensions(this IFolderPath folderPath,
      params string[] extensions)
    {
      return folderPath.GetChildFilesWithExtensions(false, extensions.ToList());
    }

    private static FileAttributes GetCombinedAttribute(IEnumerable<FileAttributes> attributes)
    {
      // Starts at zero, so an empty list combines to no attributes; after inversion that allows
      // everything.
      var combinedAttribute = (FileAttributes) 0;
      foreach (var attr in attributes)
      {
        combinedAttribute |= attr;
      }

      return combinedAttribute;
    }

    private static IFolderPath FromSpecialFolder(Environment.SpecialFolder specialFolder)
    {
      var folderPath = Environment.GetFolderPath(specialFolder);

      if (string.IsNullOrEmpty(folderPath))
        throw new DirectoryNotFoundException("SpecialFolder: " + specialFolder);

      return new FolderPath(folderPath);
    }

    /// <summary>
    /// Renames the ancestor path to the specified new name.
    /// </summary>
    public static IFolderPath RenameAncestor(this IFolderPath folderPath, IFolderPath ancenstor, string newName)
    {
      var pathSegments = new List<string>();
      pathSegments.Add(folderPath.FolderName);
      var currentLocation = folderPath.Parent;
      // Walks up until the ancestor is found. When the ancestor is never reached, currentLocation
      // ends as null and the path is returned unchanged.
      while (currentLocation != null && !currentLocation.Equals(ancenstor))
      {
        pathSegments.Insert(0, currentLocation.FolderName);
        currentLocation = currentLocation.Parent;
      }
      // The new name takes the ancestor's place as the first segment, e.g. renaming b in a\b\c\d
      // to x gives a\x\c\d.
      pathSegments.Insert(0, newName);
      if (currentLocation != null)
      {
        // When the ancestor is a root its Parent may be null, and this call then fails.
        var oldAncestor = currentLocation.Parent;
        return oldAncestor.Combine<IFolderPath>(pathSegments.ToArray());
      }
      return folderPath;
    }

    public static void OpenFolderInExplorer(this IFolderPath folderPath)
    {
      var fs = folderPath as IFileSystemObject;
      if (fs == null) throw new InvalidOperationException();

      // The folder path is passed to StartProcess, which opens it with the shell's default
      // handler.
      fs.FileSystem.StartProcess(folderPath.OriginalPath);
    }
  }
}
