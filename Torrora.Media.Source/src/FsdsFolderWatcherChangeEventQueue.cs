/*
 * Drains the base class's queue of raw file-system events, as the class comment describes. Each
 * raw event is wrapped in a `FolderWatcherChangeEventArgs` tied to the folder owner, and kept
 * events are collected into one list that is sent only after the queue is empty. After each event
 * is taken, any following queued events that repeat it or fall under its path are dropped, so
 * repeated events for one path are not sent twice. Correct results depend on the base queue's
 * order and on its get and peek helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source
{
    /// <summary>
    /// Processes folderwatcher change event args to filters all the multiple
    /// file system events that Windows generates for 1 user action,
    /// resulting in 1 event for the user.
    /// </summary>
    internal sealed class FsdsFolderWatcherChangeEventQueue :
        FolderWatcherChangeEventQueue<FolderWatcherChangeEventArgs>
    {
        internal FsdsFolderWatcherChangeEventQueue(IFolderOwner folderOwner) : base(folderOwner)
        {
        }

        internal FsdsFolderWatcherChangeEventQueue(IFolderOwner folderOwner, bool processAllEvents) :
            base(folderOwner, processAllEvents)
        {
        }

        internal FsdsFolderWatcherChangeEventQueue(IFolderOwner folderOwner, bool processAllEvents,
                                                   int requiredDownTime) :
                                                       base(folderOwner, processAllEvents, requiredDownTime)
        {
        }

        /// <summary>
        /// When not processing all events, a notification built from the first queued item is sent
        /// at once and the loop below still runs. Indexing `[0]` requires a non-empty queue.
        /// </summary>
        protected override void FilterThenSendNotifications()
        {
            if (!_processAllEvents)
                SendNotification(new FolderWatcherChangeEventArgs(_workQueueAsList[0], _folderOwner));

            // Despite its name, this list gathers renames and every other kept event, in queue
            // order, for sending after the loop.
            IList<FolderWatcherChangeEventArgs> renameList = new List<FolderWatcherChangeEventArgs>();

            while (_workQueueAsList.Count > 0)
            {
                // This call removes the head of the queue; without that the `Count` check would
                // never reach zero.
                var args = GetNextQueueAsArrayItem();
                var fwceArg = new FolderWatcherChangeEventArgs(args, _folderOwner);
                if (fwceArg.SenderChangeType == EventSenderType.RenameMove)
                {
                    renameList.Add(fwceArg);
                }
                else
                {
                    AddNotificationItem(args, renameList, fwceArg);
                }
                // Runs after every item, including renames, so follow-up events for the same path
                // or its descendants are removed before the next pass.
                DiscardUnrequiredEventArgs(args);
            }
            foreach (var newE in renameList)
            {
                SendNotification(newE);
            }
        }

        /// <summary>
        /// Kept events are deletes, non-`Changed` events whose new path is an existing file, and
        /// renames whose old path is an existing folder. A created folder may already have been
        /// added by `AddCreatedFolderItem`.
        /// </summary>
        private void AddNotificationItem(FileSystemEventArgs args, IList<FolderWatcherChangeEventArgs> argList,
                                         FolderWatcherChangeEventArgs fwceArg)
        {
            AddCreatedFolderItem(args, fwceArg, argList);
            if (args.ChangeType == WatcherChangeTypes.Deleted ||
                (fwceArg.NewFullPath.IsFileExists && args.ChangeType != WatcherChangeTypes.Changed) ||
                (fwceArg.OldFullPath.IsFolderExists && args.ChangeType == WatcherChangeTypes.Renamed))
            {
                argList.Add(fwceArg);
            }
        }

        private void AddCreatedFolderItem(FileSystemEventArgs args, FolderWatcherChangeEventArgs fwceArg,
                                          IList<FolderWatcherChangeEventArgs> argList)
        {
            // A newly created folder is kept only when the next queued event is not inside it.
            // Example: Created `D:\pics\new` followed by Created `D:\pics\new\a.jpg` drops the
            // folder event, while a folder event with an empty queue after it is kept.
            if (args.ChangeType == WatcherChangeTypes.Created && fwceArg.OldFullPath.IsFolderExists)
            {
                var peekArg = PeekNextQueueAsArrayItem();
                bool containsFolderPath = false;
                if (peekArg != null)
                {
                    containsFolderPath = peekArg.FullPath.Contains(args.FullPath);
                }
                if (peekArg == null || !containsFolderPath)
                {
                    argList.Add(fwceArg);
                }
            }
        }

        /// <summary>
        /// When dragging and dropping, Windows and the filewatcher can
        /// process the descendant folder contents 2X.  The result is
        /// to double the events for the descendant folder and its files.
        /// This method throws those 2X events away.  It works because
        /// the child folder is dragged and dropped immediately after the
        /// parent.
        /// </summary>
        /// <param name="args">Event args to reference.</param>
        private void DiscardUnrequiredEventArgs(FileSystemEventArgs args)
        {
            // The peek returns null on an empty queue, which ends the loop.
            var nextArgs = PeekNextQueueAsArrayItem();
            while (nextArgs != null)
            {
                nextArgs = DiscardEventArgAndGetNext(nextArgs, args);
            }
        }

        /// <summary>
        /// Drops the next event when it has the same path and is either `Changed` or of the same
        /// type, or when it lies under the current path. Example: after Created `D:\p\f`, a Changed
        /// `D:\p\f` and then Created `D:\p\f\g` are both removed. The first event that matches
        /// neither rule stops the discarding.
        /// </summary>
        private FileSystemEventArgs DiscardEventArgAndGetNext(FileSystemEventArgs nextArg, FileSystemEventArgs args)
        {
            bool isSamePath = (nextArg.FullPath == args.FullPath);
            bool isWatchedForChanges = (nextArg.ChangeType == WatcherChangeTypes.Changed);
            bool isSameChangeType = (nextArg.ChangeType == args.ChangeType);
            bool isChildForExpire = FolderPath.IsAncestor(new FullPath(args.FullPath),
                new FullPath(nextArg.FullPath));
            if ((isSamePath && (isWatchedForChanges || isSameChangeType)) ||
                isChildForExpire)
            {
                GetNextQueueAsArrayItem();
                nextArg = PeekNextQueueAsArrayItem();
                return nextArg;
            }
            return null;
        }
    }
}
