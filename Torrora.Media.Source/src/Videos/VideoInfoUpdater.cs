/*
 * Keeps one background Task per library folder for gathering file information, plus one expedited
 * Task that pauses the folder tasks while it exists and resumes them when it ends. The folder map
 * is guarded by _setVideoInfoTaskLocker and copied under that lock before loops or waits, so tasks
 * are paused, polled or awaited without holding it. Progress comes either from operation counts of
 * the tasks or from a set of item ids recorded by LogProcessedInfo. Tasks are registered unstarted
 * by AddInfoTask and run later through UpdateInfoOnLibraryLoad or RunSetFileItemInfoTask.
 */
using System;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Source.Videos
{
    internal class VideoInfoUpdater : DisposableBase, IFsdsFileItemInfoUpdater
    {
        #region instance fields

        private readonly object _setVideoInfoTaskLocker = new object();
        /// <summary>
        /// Maps each library folder to its info task, at most one per folder, since AddInfoTask
        /// overwrites the entry. Read or changed only under _setVideoInfoTaskLocker.
        /// </summary>
        private readonly IDictionary<ILibraryFolder, Task> _setVideoInfoTasks;

        /// <summary>
        /// Null until the first GetExpeditedInfoTask call; each later call cancels it and replaces
        /// it.
        /// </summary>
        private Task _expeditedVideoInfoTask;
        private readonly object _processedInfoLocker = new object();
        /// <summary>
        /// Ids of items whose information step has finished, guarded by _processedInfoLocker; being
        /// a set, a repeated id is counted once.
        /// </summary>
        private HashSet<IMediaRef> _processedInfos;

        #endregion

        #region constructors

        internal VideoInfoUpdater()
        {
            _setVideoInfoTasks = new Dictionary<ILibraryFolder, Task>();
            _processedInfos = new HashSet<IMediaRef>();
        }

        #endregion constructors

        /// <summary>
        /// VideoLibrary calls this from the finally block of GetFileItemInformation, so an item
        /// counts as processed even when reading its information throws.
        /// </summary>
        internal void LogProcessedInfo(IMediaRef id)
        {
            lock (_processedInfoLocker)
            {
                _processedInfos.Add(id);
            }
        }

        /// <summary>
        /// Pauses every unfinished folder task and returns a new expedited task for the caller to
        /// fill and start with RunExpeditedItemInfoTask. Any earlier expedited task is cancelled
        /// first, so only one is live.
        /// </summary>
        public Task GetExpeditedInfoTask()
        {
            IDictionary<ILibraryFolder, Task> setVideoInfoTasks;
            lock (_setVideoInfoTaskLocker)
            {
                // Works on a copy so the pausing loop runs outside the lock. This is the only
                // place that takes _processedInfoLocker while holding _setVideoInfoTaskLocker; new
                // code needing both should keep that order.
                setVideoInfoTasks = new Dictionary<ILibraryFolder, Task>(_setVideoInfoTasks);
                // This clears the processed set under _processedInfoLocker, so
                // per-item progress restarts from zero for the new expedited batch.
                lock (_processedInfoLocker)
                {
                    _processedInfos.Clear();
                }
            }
            foreach (Task setVideoInfoTask in setVideoInfoTasks.Values)
            {
                if (!setVideoInfoTask.IsEnded && !setVideoInfoTask.IsFailed)
                {
                    setVideoInfoTask.Paused = true;
                }
            }
            if (_expeditedVideoInfoTask != null)
            {
                _expeditedVideoInfoTask.Cancel();
                _expeditedVideoInfoTask = null;
            }
            _expeditedVideoInfoTask = new Task("ExpeditedVideoInfo");
            // When this task ends, UnPauseInfoTasks resumes the folder tasks paused above.
            _expeditedVideoInfoTask.WhenEnded(UnPauseInfoTasks);
            return _expeditedVideoInfoTask;
        }

        /// <summary>
        /// Clears Paused only on tasks that are still unfinished and paused, iterating a copy of
        /// the map outside the lock.
        /// </summary>
        private void UnPauseInfoTasks()
        {
            IDictionary<ILibraryFolder, Task> setVideoInfoTasks;
            lock (_setVideoInfoTaskLocker)
            {
                setVideoInfoTasks = new Dictionary<ILibraryFolder, Task>(_setVideoInfoTasks);
            }
            foreach (Task setVideoInfoTask in setVideoInfoTasks.Values)
            {
                if (!setVideoInfoTask.IsEnded && !setVideoInfoTask.IsFailed && setVideoInfoTask.Paused)
                {
                    setVideoInfoTask.Paused = false;
                }
            }
        }

        /// <summary>
        /// Counts the given items whose id is in the processed set; for example 5 selected items of
        /// which 3 were logged since the last GetExpeditedInfoTask give 3 of 5. The lock is taken
        /// per item, so items logged during the loop may or may not be counted.
        /// </summary>
        internal FileInfoStatus GetInProgressFileInfoStatusForItems(IList<IFsdsFileItem> selectedItems)
        {
            int completedOperations = 0;
            foreach (IFsdsFileItem fileItem in selectedItems)
            {
                lock (_processedInfoLocker)
                {
                    if (_processedInfos.Contains(fileItem.Id))
                    {
                        completedOperations++;
                    }
                }
            }
            return new FileInfoStatus(completedOperations, selectedItems.Count);
        }

        /// <summary>
        /// Prefers the summed folder-task progress and falls back to the expedited task when that
        /// yields nothing.
        /// </summary>
        public FileInfoStatus GetInProgressFileInfoStatus()
        {
            if (TryGetLoadFileInfoStatus(out FileInfoStatus loadFileInfoStatus))
            {
                return loadFileInfoStatus;
            }

            return GetExpeditedFileInfoStatus();
        }

        /// <summary>
        /// Reports 0 of 0 when there is no expedited task or it has ended or failed.
        /// </summary>
        private FileInfoStatus GetExpeditedFileInfoStatus()
        {
            int completedOperations = 0;
            int totalOperations = 0;
            if (_expeditedVideoInfoTask != null && !_expeditedVideoInfoTask.IsEnded && !_expeditedVideoInfoTask.IsFailed)
            {
                TaskStatus taskStatus = _expeditedVideoInfoTask.TaskStatus;
                completedOperations += taskStatus.CompletedOperations;
                totalOperations += taskStatus.TotalOperations;
            }
            return new FileInfoStatus(completedOperations, totalOperations);
        }

        /// <summary>
        /// Sums operation counts over unfinished folder tasks. Returns false with a null status as
        /// soon as an unfinished task is paused. Otherwise returns true only for a positive total:
        /// tasks at 2/10 and 4/6 give 6 of 16 and true, while all tasks ended gives 0 of 0, false,
        /// and a non-null status.
        /// </summary>
        public bool TryGetLoadFileInfoStatus(out FileInfoStatus fileInfoStatus)
        {
            fileInfoStatus = null;

            IDictionary<ILibraryFolder, Task> videoListVideoInfoTasks;
            lock (_setVideoInfoTaskLocker)
            {
                videoListVideoInfoTasks = new Dictionary<ILibraryFolder, Task>(_setVideoInfoTasks);
            }
            int completedOperations = 0;
            int totalOperations = 0;
            foreach (Task setVideoInfoTask in videoListVideoInfoTasks.Values)
            {
                if (setVideoInfoTask.IsEnded || setVideoInfoTask.IsFailed)
                {
                    continue;
                }

                if (setVideoInfoTask.Paused)
                {
                    return false;
                }

                TaskStatus taskStatus = setVideoInfoTask.TaskStatus;
                completedOperations += taskStatus.CompletedOperations;
                totalOperations += taskStatus.TotalOperations;
            }

            fileInfoStatus = new FileInfoStatus(completedOperations, totalOperations);
            return totalOperations > 0;
        }

        public void AddInfoTask(IFsdsList addedList, String setThumbnailTask)
        {
            // The hard cast throws if FolderPath is not an ILibraryFolder, unlike GetInfoTask,
            // which returns null.
            AddInfoTask((ILibraryFolder)addedList.FolderPath, setThumbnailTask);
        }

        /// <summary>
        /// Starts every registered folder task on a new thread at lowest priority, after 8 seconds
        /// for MediaSource.UserFolder and at once otherwise.
        /// </summary>
        public void UpdateInfoOnLibraryLoad(MediaSource mediaSource)
        {
            int timeToDelayInSeconds = mediaSource == MediaSource.UserFolder ? 8 : 0;
            lock (_setVideoInfoTaskLocker)
            {
                foreach (Task videoListVideoInfoTask in _setVideoInfoTasks.Values)
                {
                    RunSetFileItemInfoTask(videoListVideoInfoTask, timeToDelayInSeconds);
                }
            }
        }

        /// <summary>
        /// Waits outside the lock for every current folder task to end, then registers a fresh
        /// unstarted task, named folder name plus taskNameSuffix, for each of those folders. Work
        /// added afterwards lands in the new tasks, which must be started again, as
        /// RescanUnsupportedVideos does through UpdateInfoOnLibraryLoad.
        /// </summary>
        public void WaitForInfoTasksToEnd(string taskNameSuffix)
        {
            IList<Task> oldSetVideoItemInfoTasks;
            IList<ILibraryFolder> setVideoInfoTasksFolders;
            lock (_setVideoInfoTaskLocker)
            {
                oldSetVideoItemInfoTasks = new List<Task>(_setVideoInfoTasks.Values);
                setVideoInfoTasksFolders = new List<ILibraryFolder>(_setVideoInfoTasks.Keys);
            }

            foreach (Task setVideoItemInfoTask in oldSetVideoItemInfoTasks)
            {
                if (setVideoItemInfoTask != null)
                {
                    setVideoItemInfoTask.IsEndedWait();
                }
            }
            
            lock (_setVideoInfoTaskLocker)
            {
                foreach (ILibraryFolder videoListFolder in setVideoInfoTasksFolders)
                {
                    // AddInfoTask takes _setVideoInfoTaskLocker again; C# locks are reentrant on
                    // the same thread, so this nesting does not block.
                    AddInfoTask(videoListFolder, taskNameSuffix);
                }
            }
        }

        /// <summary>
        /// Does nothing when the list has no ILibraryFolder path or no registered task.
        /// </summary>
        public void AddOperationToInfoTask(IFsdsList list, Operation operation)
        {
            Task setVideoInfoTask = GetInfoTask(list);
            if (setVideoInfoTask != null)
            {
                setVideoInfoTask.AddOperation(operation);
            }
        }

        /// <summary>
        /// Skips tasks with a pending cancel request; ResumeAllInfoTasks clears Paused on all tasks
        /// without that check.
        /// </summary>
        public void PauseAllInfoTasks()
        {
            lock (_setVideoInfoTaskLocker)
            {
                foreach (Task setVideoInfoTask in _setVideoInfoTasks.Values)
                {
                    if (!setVideoInfoTask.IsCancelRequested)
                    {
                        setVideoInfoTask.Paused = true;
                    }
                }
            }
        }

        public void ResumeAllInfoTasks()
        {
            lock (_setVideoInfoTaskLocker)
            {
                foreach (Task setVideoInfoTask in _setVideoInfoTasks.Values)
                {
                    setVideoInfoTask.Paused = false;
                }
            }
        }

        public void WaitForInfoTaskEnded(IFsdsList videoList, string taskNameSuffix)
        {
            WaitForInfoTaskEnded((ILibraryFolder)(videoList.FolderPath), taskNameSuffix);
        }

        /// <summary>
        /// Blocks until the folder's task ends if one exists; either way a fresh unstarted task is
        /// then registered for the folder and must be run by the caller.
        /// </summary>
        public void WaitForInfoTaskEnded(ILibraryFolder videoFolder, string taskNameSuffix)
        {
            Task task;
            bool foundTask;
            lock (_setVideoInfoTaskLocker)
            {
                foundTask = _setVideoInfoTasks.TryGetValue(videoFolder, out task);
            }

            if (foundTask)
            {
                task.IsEndedWait();
            }
            AddInfoTask(videoFolder, taskNameSuffix);
        }

        public void AddInfoTask(ILibraryFolder videoFolder, string taskNameSuffix)
        {
            string taskName = videoFolder.FolderName + taskNameSuffix;
            lock (_setVideoInfoTaskLocker)
            {
                // Replaces any existing task for the folder without cancelling it; the old one is
                // just dropped from the map.
                _setVideoInfoTasks[videoFolder] = new Task(taskName, LogManager.Logger);
            }
        }

        public Task GetInfoTask(IFsdsList videoList)
        {
            // Soft cast, so a list whose path is not an ILibraryFolder yields null.
            var videoFolder = videoList.FolderPath as ILibraryFolder;
            if (videoFolder == null)
            {
                return null;
            }
            return GetVideoListVideoInfoTask(videoFolder);
        }

        private Task GetVideoListVideoInfoTask(ILibraryFolder videoFolder)
        {
            Task setVideoInfoTask;
            lock (_setVideoInfoTaskLocker)
            {
                _setVideoInfoTasks.TryGetValue(videoFolder, out setVideoInfoTask);
            }

            return setVideoInfoTask;
        }

        public void RunExpeditedItemInfoTask()
        {
            // Does nothing before the first GetExpeditedInfoTask call.
            _expeditedVideoInfoTask?.RunOnNewThread();
        }

        public void RunSetFileItemInfoTask(IFsdsList videoList, int delay)
        {
            Task task = GetInfoTask(videoList);
            RunSetFileItemInfoTask(task, delay);
        }

        private void RunSetFileItemInfoTask(Task task, int delay)
        {
            // delay is in whole seconds; a null task, meaning no task is registered for the list,
            // is ignored.
            task?.RunOnNewThreadAfter(new TimeSpan(0, 0, 0, delay), System.Threading.ThreadPriority.Lowest);
        }

        public void CancelInfoTask(IFsdsList videoList)
        {
            Task setVideoInfoTask = GetInfoTask(videoList);
            setVideoInfoTask?.Cancel();
        }

        public void CancelInfoTask(ILibraryFolder libraryFolder)
        {
            Task setVideoInfoTask = GetVideoListVideoInfoTask(libraryFolder);
            setVideoInfoTask?.Cancel();
        }

        /// <summary>
        /// Cancels and removes all folder tasks under the lock, then cancels the expedited task;
        /// afterwards folder lookups return null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_setVideoInfoTaskLocker)
                {
                    foreach (Task setVideoInfoTask in _setVideoInfoTasks.Values)
                    {
                        setVideoInfoTask.Cancel();
                    }
                    _setVideoInfoTasks.Clear();
                }

                _expeditedVideoInfoTask?.Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
