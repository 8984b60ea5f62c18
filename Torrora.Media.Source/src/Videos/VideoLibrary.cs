using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.FileSystem;
using Torrora.Media.Videos;

namespace Torrora.Media.Source.Videos
{
    /// <summary>
    /// The VideoLibrary class provides access to all the videos
    /// in the library. An instance of the VideoLibrary
    /// holds the library as of the time it was last queried.
    /// To get the latest changes a new instance of VideoLibrary
    /// needs to be created. The VideoLibrary is populated from all
    /// FsdsLists that have a video based IFsdsFolderType instance.
    /// </summary>
    public class VideoLibrary : FsdsLibrary, IVideoLibrary
    {
        #region event declarations

        /// <summary>
        /// Notifies listeners when info about one of the files contained in this library
        /// has been updated. This causes the library(or a subset of it) to no longer match
        /// the information in the library.
        /// </summary>
        public event EventHandler<FileItemInfoUpdatedEventArgs> VideoInfoUpdated;

        #endregion

        #region instance fields

        /// <summary>
        /// Only one rescan runs at a time; RescanUnsupportedVideos stops the previous one.
        /// </summary>
        private Task _rescanUnsupportedVideosTask;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the VideoLibrary class.
        /// </summary>
        /// <param name="libraryToClone"></param>
        public VideoLibrary(IVideoLibrary libraryToClone) : base(libraryToClone)
        {
        }

        /// <summary>
        /// The node-based sync engine (Torrora.Media.Sync) hands in the desktop thumbnail services; this library keeps its
        /// thumbnails in its own cache, so it takes the session only.
        /// </summary>
        public VideoLibrary(IFolderLibrarySession folderLibrarySession, IThumbnailService thumbnailService,
            IThumbnailDatabase thumbnailDatabase, IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory)
            : this(folderLibrarySession)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VideoLibrary class.
        /// </summary>
        /// <param name="folderLibrarySession"></param>
        public VideoLibrary(IFolderLibrarySession folderLibrarySession) : this(folderLibrarySession, new CancelToken())
        {
        }

        /// <summary>
        /// Initializes a new instance of the VideoLibrary class.
        /// can be cancelled.
        /// </summary>
        /// <param name="folderLibrarySession"></param>
        /// <param name="libraryLoadTask">Represents a thread that may be cancelled.</param>
        public VideoLibrary(IFolderLibrarySession folderLibrarySession, ICancelable libraryLoadTask)
            : base(folderLibrarySession, libraryLoadTask, new VideoInfoUpdater(), ConstantFileExtensions.SupportedVideoExtensions)
        {
            // Field declared in the base class; video libraries turn it on.
            _ensureCreatedFileExistence = true;
        }

        #endregion

        private VideoInfoUpdater VideoInfoUpdater => (VideoInfoUpdater)_fileItemInfoUpdater;

        #region public class methods

        /// <summary>
        /// Creates a VideoLibrary populated from the folders of the session.
        /// </summary>
        /// <param name="folderLibrarySessionData"></param>
        /// <param name="task">Represents a thread that may be cancelled.</param>
        /// <param name="startInfoProcessing"></param>
        /// <returns></returns>
        public static IVideoLibrary GetLibrary(IFolderLibrarySession folderLibrarySessionData, ICancelable task, bool startInfoProcessing)
        {
            var videoLibrary = new VideoLibrary(folderLibrarySessionData, task);
            foreach (LibraryFolder videoFolder in folderLibrarySessionData.GetSessionFolders())
            {
                videoLibrary.AddListToLibrary(videoFolder);
            }

            // Tasks are paused before processing starts so that, when asked, they are queued but
            // do no work until resumed.
            if (!startInfoProcessing)
            {
                videoLibrary._fileItemInfoUpdater.PauseAllInfoTasks();
            }
            videoLibrary.StartFileItemInfoProcessing();

            return videoLibrary;
        }

        #endregion

        #region public instance methods

        /// <summary>
        /// Stop the task that collects video information in the background.
        /// </summary>
        public void PauseInformationGatheringTasks()
        {
            _fileItemInfoUpdater.PauseAllInfoTasks();
        }
        
        /// <summary>
        /// Start or resume the task that collects video information in the background.
        /// </summary>
        public void ResumeInformationGatheringTasks()
        {
            _fileItemInfoUpdater.ResumeAllInfoTasks();
        }

        /// <summary>
        /// Gets videos marked as "Not supported" for another attempt at loading the correct info.
        /// </summary>
        public void RescanUnsupportedVideos()
        {
            // Starting a new rescan stops the earlier one rather than running both.
            if (_rescanUnsupportedVideosTask != null)
            {
                Task.Stop(_rescanUnsupportedVideosTask);
            }
            _rescanUnsupportedVideosTask = new Task("RescanUnsupportedVideos");
            _rescanUnsupportedVideosTask.AddOperation(() =>
                                                      {
                                                          // Existing folder tasks must end first. This also
                                                          // installs fresh tasks that the reset and rescan
                                                          // operations below are queued onto.
                                                          _fileItemInfoUpdater.WaitForInfoTasksToEnd("RescanUnsupportedVideos");
                                                          // Copied to a list so that the two passes below see
                                                          // the same set even as statuses change.
                                                          IList<IFsdsFileItem> unsupportedVideos = new List<IFsdsFileItem>(FileItems.Where(video => ((IMediaItemStatus)video).LastKnownTransformStatus == MediaItemStatusTransform.Unsupported));
                                                          foreach (IFsdsFileItem video in unsupportedVideos)
                                                          {
                                                              // Resets are queued before the rescans, so each
                                                              // folder task marks the items Unknown before it
                                                              // gathers their info again.
                                                              ResetTransformStatus(video.Owner as IFsdsList, video);
                                                          }

                                                          foreach (IFsdsFileItem video in unsupportedVideos)
                                                          {
                                                              // Local copy captured by the lambda for each item.
                                                              IFsdsFileItem currentItem = video;
                                                              _fileItemInfoUpdater.AddOperationToInfoTask(video.Owner as IFsdsList, () =>
                                                                                                    {
                                                                                                        // Passes true to force a transcoder query instead of
                                                                                                        // using cached info.
                                                                                                        GetFileItemInformation(currentItem, currentItem.Owner as IFsdsList, true);
                                                                                                    });
                                                          }
                                                          // Starts the new folder tasks, using the same
                                                          // per-source delay as a normal load.
                                                          _fileItemInfoUpdater.UpdateInfoOnLibraryLoad(_folderLibrarySession.MediaSource);
                                                      });
            _rescanUnsupportedVideosTask.RunOnThreadPool();
        }

        private void ResetTransformStatus(IFsdsList list, IFsdsFileItem item)
        {
            Task setVideoInfoTask = _fileItemInfoUpdater.GetInfoTask(list);
            // GetInfoTask returns null for a list without a library folder, and this call does not
            // check for that.
            setVideoInfoTask.AddOperation(() =>
                                                {
                                                    ((IMediaItemStatus) item).LastKnownTransformStatus = MediaItemStatusTransform.Unknown;
                                                    Eventer.Raise(this, VideoInfoUpdated, new FileItemInfoUpdatedEventArgs(item, item.Owner as IFsdsList, null));
                                                });
        }

        protected override IEnumerable<IFilePath> GetSupportedFilesInFolder(IFolderPath folder, bool includeSubfolders)
        {
            foreach (IFilePath filePath in folder.GetChildFilesWithExtensionsFilterSystemFiles(includeSubfolders, ConstantFileExtensions.SupportedVideoExtensions))
            {
                // Checked for each file, so cancelling a load stops the enumeration between files.
                _libraryLoadTask.ThrowIfCancelRequested();
                yield return filePath;
            }
        }

        protected override void GetFileItemInformation(IFsdsFileItem fileItem, IFsdsList list, bool forceRescan)
        {
            try
            {
                VideoInfo videoInfo = null;
                bool isCachedVideoInfo = false;
                // After disposal no info is fetched, but the item is still logged as processed in
                // finally.
                if (!IsDisposed)
                {
                    Validate.ParamNotNull(_folderLibrarySession, nameof(_folderLibrarySession));
                    if (forceRescan)
                    {
                        videoInfo = global::Videos.VideoUtilities.GetVideoInfoFromTranscoder(fileItem.Id, global::Videos.VideoTranscoderServicePool.Instance, fileItem.FilePath);
                    }
                    else
                    {
                        videoInfo = global::Videos.VideoUtilities.GetVideoInfo(global::Videos.VideoTranscoderServicePool.Instance, fileItem.Id, fileItem.FilePath, _folderLibrarySession.MediaSource, out isCachedVideoInfo);
                    }
                }

                if (videoInfo != null)
                {
                    SetVideoInfoProperties(videoInfo, fileItem, list, isCachedVideoInfo);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the progress counts always advance.
                VideoInfoUpdater.LogProcessedInfo(fileItem.Id);
            }
        }

        /// <summary>
        /// Notifies the application that the information about a video has been updated
        /// It sets information about a video item that is gathered in the background thread
        /// </summary>
        /// <param name="videoInfo">The video information</param>
        /// <param name="fileItem">The video file</param>
        /// <param name="videoList">The list containing the video</param>
        /// <param name="isCachedVideoInfo">Check the video info object is from cached or not.</param>
        public void SetVideoInfoProperties(VideoInfo videoInfo, IFsdsFileItem fileItem, IFsdsList videoList, bool isCachedVideoInfo)
        {
            // A thumbnail is set only for supported videos that have non-empty thumbnail bytes.
            if (videoInfo.Thumbnail != null && videoInfo.Thumbnail.Length > 0 && videoInfo.Supported)
            {
                using (var memoryStream = new MemoryStream(videoInfo.Thumbnail))
                {
                    using (var image = Image.FromStream(memoryStream))
                    {
                        fileItem.Thumbnail = new Bitmap(image);
                    }
                }
            }

            ((IMediaItemStatus)fileItem).UnsupportedTransformReason = videoInfo.UnsupportedReason;
            // A list becomes supported once any one of its videos is supported. This never sets it
            // back to false.
            if (!((IMediaItemList<IVisualMediaItem>)videoList).IsSupported && videoInfo.Supported)
            {
                ((IMediaItemList<IVisualMediaItem>)videoList).IsSupported = true;
            }
            ((IMediaItemStatus)fileItem).LastKnownTransformStatus = videoInfo.Supported ? MediaItemStatusTransform.Supported : MediaItemStatusTransform.Unsupported;
            Eventer.Raise(this, VideoInfoUpdated, new FileItemInfoUpdatedEventArgs(fileItem, videoList, GetFileInfoStatus()));
        }

        public FileInfoStatus GetInProgressFileInfoStatusForItems(IList<IFsdsFileItem> selectedItems)
        {
            return VideoInfoUpdater.GetInProgressFileInfoStatusForItems(selectedItems);
        }

        #endregion

        #region instance methods

        protected override bool IsSupportedFileItemType(IFilePath filePath)
        {
            foreach (string extension in ConstantFileExtensions.SupportedVideoExtensions)
            {
                // Each extension is normalized before it is compared with the file's extension.
                if (extension.NormalizeExtension() == filePath.FileExtension)
                {
                    return true;
                }
            }
            return false;
        }

        protected void RemoveFileItemFromInfoLibrary(IntegerFsdsFileItemId id)
        {
            global::Videos.VideoInfoLibrary.Instance.RemoveVideoInfo(id);
        }

        protected override IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, ILibraryFolder parentFolder, IntegerFsdsFileItemId id)
        {
            var fileItem = new Video(list, filePath, parentFolder, id);
            return fileItem;
        }

        protected override IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder)
        {
            return new VideoList(this, libraryFolder);
        }

        #region disposal pattern

        #region override/implementation of DisposableBase

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Task.Stop(_rescanUnsupportedVideosTask);
            }
            base.Dispose(disposing);
        }

        #endregion override/implementation of DisposableBase

        #endregion disposal pattern

        #endregion instance methods
    }
}
