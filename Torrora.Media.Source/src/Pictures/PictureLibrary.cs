/*
 * Builds a folder-backed picture library on FsdsLibrary by supplying the picture-specific hooks
 * that the base class calls. GetLibrary constructs it with a caller's cancel task, registers each
 * session folder as a list, and only then starts item-info processing, so every list exists before
 * processing begins. File discovery keeps only files with supported picture extensions and checks
 * for cancellation at each file. Each file item is marked Available or FormatNotSupported from its
 * extension alone, with no per-file scan.
 */
using System.Collections.Generic;
using log4net;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;
using CalneVio.Services.Tasks;
using Torrora.Media.Common;
using Torrora.Media.Pictures;

namespace Torrora.Media.Source.Pictures
{
  public class PictureLibrary : FsdsLibrary, IPictureLibrary
  {
    public PictureLibrary(IPictureLibrary libraryToClone)
      : base(libraryToClone)
    {
    }

    /// <summary>
    /// The node-based sync engine (Torrora.Media.Sync) hands in the desktop thumbnail services; this library keeps its
    /// thumbnails in its own cache, so it takes the session only.
    /// </summary>
    public PictureLibrary(IFolderLibrarySession folderLibrarySession, IThumbnailService thumbnailService,
      IThumbnailDatabase thumbnailDatabase, IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory)
      : this(folderLibrarySession)
    {
    }

    /// <summary>
    /// Supplies a new CancelToken that the caller holds no reference to.
    /// </summary>
    public PictureLibrary(IFolderLibrarySession folderLibrarySession)
      : this(folderLibrarySession, new CancelToken())
    {
    }

    public PictureLibrary(IFolderLibrarySession folderLibrarySession, ICancelable libraryLoadTask)
      : base(folderLibrarySession, libraryLoadTask, new PictureInfoUpdater(), ConstantFileExtensions.SupportedPictureExtensions)
    {
    }

    public static IPictureLibrary GetLibrary(IFolderLibrarySession folderLibrarySessionData, ICancelable task)
    {
      var pl = new PictureLibrary(folderLibrarySessionData, task);
      foreach (var c in folderLibrarySessionData.GetSessionFolders())
      {
        pl.AddListToLibrary(c);
      }
      pl.StartFileItemInfoProcessing();
      return pl;
    }

    protected override IEnumerable<IFilePath> GetSupportedFilesInFolder(IFolderPath folder, bool includeSubfolders)
    {
      foreach (var child in folder.GetChildFilesWithExtensionsFilterSystemFiles(includeSubfolders, ConstantFileExtensions.SupportedPictureExtensions))
      {
        // Checked before each yield, so a cancel request throws at the next file instead of after
        // the whole folder has been listed.
        _libraryLoadTask.ThrowIfCancelRequested();
        yield return child;
      }
    }

    protected override void GetFileItemInformation(IFsdsFileItem fileItem, IFsdsList list, bool forceRescan)
    {
      // The status depends only on the extension; list and forceRescan are not consulted.
      fileItem.LastKnownSourceStatus = (IsSupportedFileItemType(fileItem.FilePath) ? MediaItemStatusSource.Available : MediaItemStatusSource.FormatNotSupported);
    }

    protected override bool IsSupportedFileItemType(IFilePath filePath)
    {
      foreach (var type in ConstantFileExtensions.SupportedPictureExtensions)
      {
        // Compares the normalized forms of both extensions and returns true at the first match; it
        // falls through to false when no supported extension matches.
        if (type.NormalizeExtension() == filePath.FileExtension.NormalizeExtension())
          return true;
      }
      return false;
    }

    protected void RemoveFileItemFromInfoLibrary(IntegerFsdsFileItemId id)
    {
    }
    protected override IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, ILibraryFolder parentFolder, IntegerFsdsFileItemId id)
    {
      IFsdsFileItem item = new FsdsFileItem(list, filePath, parentFolder, id);
      // Applies the same classification as GetFileItemInformation when the item is created, so a
      // new item has a status before any info pass runs.
      item.LastKnownSourceStatus = (IsSupportedFileItemType(item.FilePath) ? MediaItemStatusSource.Available : MediaItemStatusSource.FormatNotSupported);
      return item;
    }

    protected override IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder)
    {
      // Each library folder becomes a PictureList owned by this library.
      return new PictureList(this, libraryFolder);
    }
  }
}
