/*
 * Removes leftover files and then prunes folders under one destination folder. Execute first
 * deletes the files matching *.$$ through the connection's CommandHelper. It then walks folders
 * depth-first, deleting a folder when it has no entries or every entry's name is in the wipe list.
 * With subFoldersAndFilesOnly the walk starts at each child folder, so the destination itself is
 * kept; otherwise the destination can be deleted too. An IOException anywhere is rethrown as a
 * DataTransportException reporting DeviceDisconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using FolderPath = Torrora.Common.Filesystem.StreamBuilders.FolderLocation;

namespace Torrora.Media.Transport.Commands
{
    public class CleanupCommand : DataCommand
    {
        private readonly FolderPath _destination;
        private readonly IList<string> _filesToWipe;
        private readonly bool _subFoldersAndFilesOnly;

        /// <summary>
        /// The cast picks the IMediaRef base constructor, since a bare null would also match the
        /// IMediaItem overload; no media item is tied to a cleanup.
        /// </summary>
        public CleanupCommand(FolderPath destination, IList<string> filesToWipe, bool subFoldersAndFilesOnly,
            DataTransportConnectionManager connectionManager) : base((IMediaRef)null, connectionManager)
        {
            _destination = destination;
            _filesToWipe = filesToWipe;
            _subFoldersAndFilesOnly = subFoldersAndFilesOnly;
        }

        public override ILocation LocationA{ get { return _destination; } }

        public override ILocation LocationB { get { return _destination; } }

        public override DataTransportStatus Execute()
        {
            return Cleanup(_destination, _filesToWipe, _subFoldersAndFilesOnly);
        }

        private DataTransportStatus Cleanup(FolderPath destinationPath, IList<string> filesToWipe, bool subFoldersAndFilesOnly)
        {
            var status = new DataTransportStatus(DataTransportStatus.StatusMessage.CleanupOk);
            try
            {
                CommandHelper.DeleteWithWildcard(destinationPath, "*.$$");
                if (subFoldersAndFilesOnly)
                {
                    foreach (IFolderPath folderPath in destinationPath.Location.GetChildFolders())
                    {
                        CleanupUnneededFolders(folderPath, filesToWipe);
                    }
                }
                else
                {
                    CleanupUnneededFolders(destinationPath.Location, filesToWipe);
                }
            }
            catch (IOException ex)
            {
                throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), ex);
            }
            return status;
        }

        /// <summary>
        /// Recurses into children before testing the folder itself, so a parent whose subfolders
        /// were just deleted can be seen as empty and removed in the same pass. A missing folder is
        /// skipped.
        /// </summary>
        private static void CleanupUnneededFolders(IFolderPath destinationPath, ICollection<string> filesToWipe)
        {
            if (destinationPath.Exists)
            {
                foreach (IFolderPath folderPath in destinationPath.GetChildFolders())
                {
                    CleanupUnneededFolders(folderPath, filesToWipe);
                }
                if (FolderOnlyContainsTrashFilesOrIsEmpty(destinationPath, filesToWipe))
                    destinationPath.TryDelete(FolderDeleteOptions.AllFilesAndFolders);
            }
        }

        /// <summary>
        /// True for an empty folder or one whose every entry, file or folder, is named in wipe.
        /// E.g. wipe {Thumbs.db}: a folder holding only Thumbs.db passes and is deleted with its
        /// contents, but adding song.mp3 makes it fail. An empty wipe list fails any non-empty
        /// folder.
        /// </summary>
        private static bool FolderOnlyContainsTrashFilesOrIsEmpty(IFolderPath path, ICollection<string> wipe)
        {
            var allWasDeleted = true;
            foreach (IFullPath item in path.GetAllChildren())
            {
                if (wipe.Count == 0)
                {
                    allWasDeleted = false;
                    break;
                }
                try
                {
                    var filename = (item as FullPath).GetFileName();
                    if (!wipe.Contains(filename))
                    {
                        allWasDeleted = false;
                        break;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // There is no break here, but the result stays false for the rest of the loop.
                    allWasDeleted = false;
                }
            }
            return allWasDeleted;
        }
    }
}
