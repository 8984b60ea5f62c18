using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
  /// <summary>
  /// Path to a folder, with helpers to combine child paths, list and filter children, delete
  /// contents under FolderDeleteOptions, move, and check write access.
  /// </summary>
  public class FolderPath : FullPath, IFolderPath
  {
    public FolderPath(string path) : base(path) { }

    /// <summary>
    /// Extracts the folder's name from the folder's path.
    /// </summary>
    public string FolderName
    {
      get { return FileSystem.GetFileName(OriginalPath); }
    }

    public bool IsEmpty
    {
      // Lists only the top level, so a folder holding just empty subfolders still counts as not
      // empty.
      get { return !GetChildren<IFullPath>(false).Any(); }
    }

    public void EnsureExists(params FileAttributes[] fileAttributes)
    {
      // The folder and any missing ancestors are created before the attributes are added, because
      // attributes can only be set on a path that exists.
      EnsureExists();
      FileSystem.AddPathAttributes(OriginalPath, fileAttributes);
    }

    /// <summary>
    /// Combine this folder path with the relative paths provided to result in a new folder, file or full path. Pass in a typeof(T) that matches your return value's type. You can choose
    /// IFolderPath, IFilePath or IFullPath.
    /// </summary>
    /// <returns>A combined path of :: this + relativePath[0] + ... relativePath[n] and whatever you choose in the generic parameter T.</returns>
    public T Combine<T>(params string[] relativePaths) where T : class, IFullPath
    {
      Validate.ParamNotNull(relativePaths, "relativePaths");

      // Only the three interfaces are accepted, so the "as T" casts below can never quietly yield
      // null for a type such as a concrete class.
      var isValidType = typeof (T) == typeof (IFolderPath) || typeof (T) == typeof (IFilePath) ||
                        typeof (T) == typeof (IFullPath);
      if (!isValidType)
      {
        throw new ArgumentException("Invalid generic type. Must be one of IFolderPath, IFilePath or IFullPath.");
      }

      var combinedPath = OriginalPath;

      // Segments are joined left to right, so Combine<IFolderPath>("a", "b") on C:\x gives
      // C:\x\a\b. An empty array returns this folder's path unchanged.
      foreach (var relativePath in relativePaths)
        combinedPath = FileSystem.GetCombinedPath(combinedPath, relativePath);

      // At this point, we know the type the client uses so we can return something appropriate.
      if (typeof (T) == typeof (IFolderPath))
        return new FolderPath(combinedPath) as T;

      if (typeof (T) == typeof (IFilePath))
        return new FilePath(combinedPath) as T;

      // Creating a full path last deliberately, since that class is our fallback option.
      return new FullPath(combinedPath) as T;
    }

    /// <summary>
    /// Checks to see if you are appending a filename, and throws an InvalidCharacterInPathException if any invalid characters are found.
    /// </summary>
    public T CombineWithFileName<T>(string pathToAppend) where T : class, IFullPath
    {
      // The check runs before combining, so a bad name throws here rather than producing a path
      // that fails later.
      if (FileSystem.HasInvalidCharacters(pathToAppend))
      {
        throw new InvalidCharacterInPathException();
      }
      return Combine<T>(pathToAppend);
    }

    /// <summary>
    /// Gets all children under this folder that match all of the predicates. The children are not recursed into unless recursiveLookup is specified.
    /// </summary>
    /// <param name="recursiveLookup">When true, use recursion to look inside child folders.</param>
    public IEnumerable<T> GetChildren<T>(bool recursiveLookup, params Predicate<T>[] predicates)
      where T : class, IFullPath
    {
      // A FileNotFoundException from any predicate counts as no match. A child that vanishes
      // during listing is dropped and does not end the enumeration.
      Func<IFullPath, bool> matchFound = arg =>
        {
          try
          {
            return predicates.All(p => p(arg as T));
          }
          catch (FileNotFoundException)
          {
            return false;
          }
        };

      // Evaluation is deferred, so the folder is read again each time the result is enumerated. A
      // predicate receives null when the item is not of type T.
      return from item in new DirectoryListing(OriginalPath, recursiveLookup)
             let path = MakeFolderPath<T>(item)
             where (path != null) && matchFound(path)
             select path as T;
    }

    /// <summary>
    /// Gets the child file in the current folder using the provided extension.
    /// You must specify the '.' in the extention string.
    /// </summary>
    /// <param name="filePath">Used to extract the filename only. If a path is provided, only the name is used.</param>
    /// <param name="extension">The extension to be substituted in with the '.' included.</param>
    public IFilePath ChildFileWithExtension(string filePath, string extension)
    {
      Validate.ParamNotNull(filePath, "filePath");
      Validate.ParamNotNull(extension, "extension");
      // GetFileName is applied twice: first to strip any directory part, then to substitute the
      // extension. For example "d\report.txt" with ".csv" gives this\report.csv.
      var newFilePath = Combine<IFilePath>(FileSystem.GetFileName(FileSystem.GetFileName(filePath), extension));
      return newFilePath;
    }

    public string GetRelativePath(IFullPath childFileOrFolder)
    {
      Validate.ParamNotNull(childFileOrFolder, "childFileOrFolder");
      return FileSystem.GetRelativePath(OriginalPath, childFileOrFolder.OriginalPath);
    }

    /// <summary>
    /// Deletes this folder and everything under it.
    /// </summary>
    public void Delete(FolderDeleteOptions options)
    {
      // Children are deleted first because the folder itself can only be removed once it is empty.
      DeleteChildren(options);
      FileSystem.RemoveFolder(OriginalPath);
    }

    /// <summary>
    /// Non-throwing version of Delete.
    /// </summary>
    public bool TryDelete(FolderDeleteOptions options)
    {
      // Removal of the folder is not attempted when any child is left, so a partial failure
      // returns false without a further exception.
      if (!TryDeleteChildren(options))
      {
        return false;
      }
      return FileSystem.TryRemoveFolder(OriginalPath);
    }

    /// <summary>
    /// Note: access denied on hidden/readonly/system files is only handled if deleting a sub-folder. It is not handled for files that exist
    /// in the top-level folder being deleted.
    /// </summary>
    public void DeleteChildren(FolderDeleteOptions options)
    {
      Validate.ParamNotNull(options, "options");

      // No work to do if there isn't a folder there.
      if (!Exists)
        return;

      // Only the top level is listed here. Deeper levels are reached when the child's own Delete
      // calls DeleteChildren again.
      foreach (FullPath child in GetChildren<IFullPath>(false))
      {
        // With DeleteNonEmptyFolders off, nothing is deleted at all, not even files, and the
        // folder stays as it is.
        if (!options.DeleteNonEmptyFolders)
        {
          break;
        }

        // Skip virtual paths.
        if (child.PathType == PathType.VirtualPath)
          continue;

        // Is it a folder?
        if (child.IsFolderExists)
        {
          // Without RecurseSubDirectories, subfolders are left in place, so the Delete that
          // follows fails on a folder that still has subfolders.
          if (options.RecurseSubDirectories)
          {
            // If we don't have privs to delete it
            if (!FileSystem.IsDeletable(child.OriginalPath))
            {
              // Figure out if we should try and force this on it or keep going.
              if (!options.ForceDeletionAttributes)
              {
                // The folder is skipped without clearing attributes, so it and its contents
                // remain.
                continue;
              }
              // Before we delete we have to remove the read-only flag if it exists for anything we're recursing into.
              FileSystem.RemovePathAttributes(child.OriginalPath, FileAttributes.ReadOnly, FileAttributes.Hidden,
                                              FileAttributes.System);
            }

            ((IFolderPath) child).Delete(options);
          }
        }
        else
        {
          ((FilePath) child).Delete();
        }
      }
    }

    /// <summary>
    /// Non-throwing version of DeleteChildren.
    /// </summary>
    /// <returns>Returns true if all of the children were deleted successfully.</returns>
    public bool TryDeleteChildren(FolderDeleteOptions options)
    {
      // A missing folder counts as successfully emptied.
      Validate.ParamNotNull(options, "options");

      // Bail if folder doesn't exist.
      if (!Exists)
      {
        return true;
      }

      foreach (FullPath child in GetChildren<IFullPath>(false))
      {
        if (!options.DeleteNonEmptyFolders)
        {
          break;
        }

        // Skip virtual paths.
        if (child.PathType == PathType.VirtualPath)
          continue;

        // Is it a folder?
        if (child.IsFolderExists)
        {
          if (options.RecurseSubDirectories)
          {
            // If we don't have privs to delete it
            if (!FileSystem.IsDeletable(child.OriginalPath))
            {
              // Figure out if we should try and force this on it or keep going.
              if (!options.ForceDeletionAttributes)
              {
                continue;
              }
              // Before we delete we have to remove the read-only flag if it exists for anything we're recursing into.
              FileSystem.RemovePathAttributes(child.OriginalPath, FileAttributes.ReadOnly, FileAttributes.Hidden,
                                              FileAttributes.System);
            }

            ((IFolderPath) child).TryDelete(options);
          }
        }
        else
        {
          ((FilePath) child).TryDelete();
        }
      }
      // Success is judged by listing the folder again rather than by the results of each
      // TryDelete, so anything skipped or left undeleted gives false.
      return IsEmpty;
    }

    /// <summary>
    /// Non-throwing version of move.
    /// </summary>
    public bool TryMove(IFolderPath destinationPath)
    {
      try
      {
        // Only IOException and UnauthorizedAccessException become false. Any other exception still
        // propagates.
        Move(destinationPath);
      }
      catch (IOException)
      {
        return false;
      }
      catch (UnauthorizedAccessException)
      {
        return false;
      }
      return true;
    }

    public void Move(IFolderPath destinationPath)
    {
      FileSystem.MoveDirectory(OriginalPath, destinationPath.OriginalPath);
    }

    /// <summary>
    /// Checks to see if the calling user has write access for this folder. Neither Exists or IsWriteable are checked, 
    /// so they should be used in addition to this method.
    /// </summary>
    public bool HasWriteAccess()
    {
      return FileSystem.DirectoryHasWriteAccess(OriginalPath);
    }

    /// <summary>
    /// Only strict ancestors count: a path is never its own ancestor, and a root has none.
    /// </summary>
    public static bool IsAncestor(IFullPath path, IFullPath possibleAncestor)
    {
      // Walk up the tree looking for a match with the possible ancestor.
      for (IFolderPath parent = path.IsRoot ? null : path.Parent; parent != null; parent = parent.Parent)
      {
        if (parent.Equals(possibleAncestor))
          return true;

        // The loop stops at the root even if Parent returns something beyond it.
        if (parent.IsRoot)
          break;
      }

      return false;
    }

    /// <summary>
    /// Creates a folder path from a specified folder path enumeration.
    /// </summary>
    /// <param name="specialFolder">One of the SpecialFolder enumerated constants, indicating the folder to get the path from.</param>
    /// <returns>Returns an IFolderPath instance retrieved from the specified folder path enumeration.</returns>
    public static IFolderPath FromSpecialFolder(Environment.SpecialFolder specialFolder)
    {
      var folderPath = Environment.GetFolderPath(specialFolder);

      if (string.IsNullOrEmpty(folderPath))
        throw new DirectoryNotFoundException("SpecialFolder: " + specialFolder);

      return new FolderPath(folderPath);
    }

    /// <summary>
    /// Missing ancestors are created recursively from the top down. Reaching a null parent before
    /// an existing folder throws DirectoryNotFoundException.
    /// </summary>
    /// <summary>
    /// The listed child as the requested path type, or null when it is of the other kind (file or folder).
    /// </summary>
    private static T MakeFolderPath<T>(IFullPath item) where T : class, IFullPath
    {
      return item as T;
    }

    private void EnsureExists()
    {
      if (!Exists)
      {
        var parent = Parent;
        if (parent == null)
          throw new DirectoryNotFoundException(ToString());
        parent.EnsureExists();
        FileSystem.CreateDirectory(OriginalPath);
      }
    }
  }
}
