/*
 * Reorders data commands so that successive commands rotate across root folders. Sort groups each
 * command by the first root folder that passes the IsAncestor check against the file path of its
 * LocationA stream location, and each group keeps its input order. It then yields one command per
 * group per round until every group is empty. If any command has no stream location or file path,
 * or falls under no root, the input is yielded unchanged. Sort is an iterator, so this work runs
 * only on enumeration.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport.Sorting;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem
{
    /// <summary>
    /// Implements an sorting algorithm to minimize the number of threads created. 
    /// The minimum number of threads needed (for current selection) is one thread per album folder.
    /// So generics commands are regrouped by album folder.
    /// </summary>
    internal class FsdsSyncCommandSorter : ICommandSorter
    {
        #region Properties
        // ----------------------------------------------------------------------------
        private IList<IFolderPath> RootFolders { get; set; }
        // ----------------------------------------------------------------------------
        #endregion


        #region Methods: public
        // ----------------------------------------------------------------------------
        public FsdsSyncCommandSorter(IList<IFolderPath> rootFolders)
        {
            RootFolders = rootFolders;
        }

        // ----------------------------------------------------------------------------
        public IEnumerable<DataCommand> Sort(IList<DataCommand> commands)
        {           
            IDictionary<IFolderPath, Queue<DataCommand>> folderDataCommands = new Dictionary<IFolderPath, Queue<DataCommand>>();
            // Set on the first command that cannot be grouped; the loop stops there and the
            // partial grouping is discarded.
            bool sortedFailed = false;
            // we need to group all commands related to same album folder.
            foreach (DataCommand command in commands)
            {
                StreamLocation streamLocation = command.LocationA as StreamLocation;
                if (streamLocation == null)
                {
                    sortedFailed = true;
                    break;
                }
                IFilePath fileLocation = streamLocation.FilePath;
                if (fileLocation == null)
                {
                    sortedFailed = true;
                    break;
                }
                IFolderPath albumFolder;
                if (!TryGetAlbumFolder(fileLocation, out albumFolder))
                {
                    sortedFailed = true;
                    break;
                }
                // The first command seen for a root creates its queue, so each root gets exactly
                // one queue, in first-seen order of insertion.
                if (!folderDataCommands.ContainsKey(albumFolder))
                {
                    folderDataCommands[albumFolder] = new Queue<DataCommand>();
                }
                folderDataCommands[albumFolder].Enqueue(command);
            }
            // Nothing has been yielded yet at this point, so returning the full input in its
            // original order produces no duplicates.
            if (sortedFailed)
            {
                foreach (DataCommand command in commands)
                {
                    yield return command;
                }
                yield break;
            }
            // Example: root A holds a1, a2, a3 and root B holds b1, with A's key enumerated first.
            // Round one yields a1 then b1 and empties B, round two yields a2, and round three
            // yields a3.
            while (folderDataCommands.Count > 0)
            {
                List<IFolderPath> emptyAlbumFolders = new List<IFolderPath>();
                foreach (IFolderPath albumFolder in folderDataCommands.Keys)
                {
                    DataCommand command = folderDataCommands[albumFolder].Dequeue();
                    yield return command;
                    // Every queue in the dictionary is non-empty at the start of a round, so the
                    // Dequeue above cannot run on an empty queue.
                    if (folderDataCommands[albumFolder].Count == 0)
                    {
                        emptyAlbumFolders.Add(albumFolder);
                    }
                }
                // Emptied roots are removed after the key loop, because removing entries while
                // enumerating Keys would throw.
                foreach (IFolderPath albumFolder in emptyAlbumFolders)
                {
                    folderDataCommands.Remove(albumFolder);
                }              
            }            
        }
        // ----------------------------------------------------------------------------
        #endregion


        #region Methods: private
        // ----------------------------------------------------------------------------
        private bool TryGetAlbumFolder(IFilePath fileLocation, out IFolderPath albumFolder)
        {
            albumFolder = null;
            foreach (IFolderPath rootFolder in RootFolders)
            {
                // The first matching root in list order wins, so with nested roots the command
                // goes to whichever root comes first.
                if (FolderPath.IsAncestor(fileLocation, rootFolder))
                {
                    albumFolder = rootFolder;
                    return true;
                }
            }
            // Returning false here makes Sort drop its grouping and fall back to the input order.
            return false;
        }
        // ----------------------------------------------------------------------------
        #endregion
    }
}
