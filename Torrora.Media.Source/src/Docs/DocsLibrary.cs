/*
 * Specializes the file-system library for documents. It is set up with the supported document
 * extensions, the name "Documents" and the My Documents folder. It creates DesktopDocument items
 * and DocsList lists, and marks each item Supported or Unsupported by its extension alone.
 */
using System;
using System.Collections.Generic;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Common.Resources;
using Torrora.Media.Docs;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Source.Docs
{
    public class DocsLibrary : Torrora.Media.FileSystem.FsdsLibrary
    {
        public DocsLibrary(IFsdsLibrary libraryToClone)
            : base(libraryToClone)
        {
        }

        public DocsLibrary(
            IFolderLibrarySession folderLibrarySession,
            IThumbnailService thumbnailService,
            IThumbnailDatabase thumbnailDatabase,
            IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumnailCacheLoaderFactory)
            : base(folderLibrarySession, ConstantFileExtensions.SupportedDocsExtensions, thumbnailService, thumbnailDatabase, thumnailCacheLoaderFactory,
                   "Documents", SpecialFolders.MyDocuments)
        {
        }

        protected override bool ShouldExcludeValidFileItemType(IFilePath filePath)
        {
            // Names beginning with "~$", such as "~$report.docx", are excluded even when their
            // extension is supported.
            return filePath.FileName.StartsWith("~$");
        }

        protected override IEnumerable<string> GetSupportedExtensions()
        {
            return ConstantFileExtensions.SupportedDocsExtensions;
        }

        protected override void SetFileItemStatusInformation(
            IFsdsFileItem               fileItem,
            IFsdsList                   list,
            bool                        forceRescan)
        {
            // Status depends only on the extension; the list and forceRescan are not consulted, so
            // a forced rescan gives the same result.
            fileItem.LastKnownSourceStatus = IsSupportedFileItemType(fileItem.FilePath)
                                                ? MediaItemStatusSource.Supported
                                                : MediaItemStatusSource.Unsupported;
        }

        protected override bool IsSupportedFileItemType(
            IFilePath filePath)
        {
            // Both sides go through NormalizeExtension before comparing, so differences it removes
            // do not matter; the first match returns true, and an empty or unmatched list gives
            // false.
            foreach (string extension in ConstantFileExtensions.SupportedDocsExtensions)
            {
                if (FilePathExtensions.NormalizeExtension(extension)
                    == FilePathExtensions.NormalizeExtension(filePath.FileExtension))
                {
                    return true;
                }
            }

            return false;
        }

        protected void RemoveFileItemFromInfoLibrary(IntegerFsdsFileItemId id)
        {
        }

        protected override IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, IntegerFsdsFileItemId id)
        {
            // The list acts as the owning provider, and its folder becomes the item's parent
            // folder.
            var fileItem = new DesktopDocument(list, filePath, list.FolderPath, id);

            // Same extension test as SetFileItemStatusInformation, so new items carry a status
            // from creation.
            fileItem.LastKnownSourceStatus = IsSupportedFileItemType(fileItem.FilePath)
                                                ? MediaItemStatusSource.Supported
                                                : MediaItemStatusSource.Unsupported;

            return fileItem;
        }

        protected override IFilePath GetRecentlyAddedFilePath(IFolderPath folderPath)
        {
            // The recently-added record is a child file of the given folder, built from the name
            // "Documents" and the "dat" extension.
            return folderPath.ChildFileWithExtension("Documents", "dat");
        }

        protected override IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder)
        {
            // A top-level list: the library folder serves as both folder and root, with no parent
            // list and not yet loaded.
            return new DocsList(this, libraryFolder, libraryFolder, null, false);
        }

        protected override string CreateAllItemsListName()
        {
            return Language.___AllDocuments;
        }

        public override void ForceAddThumbnail(IFilePath filePath, IThumbnail thumbnail)
        {
            throw new NotImplementedException();
        }
    }
}
