/*
 * Presents the connected device's picture or video folders as a folder library for one media
 * source. The media source is fixed at construction. The device is read from the device service on
 * every LibraryId or GetSessionFolders call, so results follow whichever device is connected at
 * that moment. Folder listing walks every ready drive of the device and collects that drive's
 * media folder, its camera folder unless the media folder already contains it, and, on GallaVia10
 * devices, its downloads folder. The library can't be changed through this session: Add and Remove
 * always report false and Commit does nothing.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device;
using Torrora.Media.Device;

namespace Torrora.Media.Device
{
    public class DeviceFolderLibrarySession : DisposableBase, IFolderLibrarySession
    {
        public DeviceFolderLibrarySession(MediaSource mediaSource, IDeviceService deviceService)
        {
            // Only the service is checked. An unsupported media source is accepted here and only
            // shows up later, as a NotSupportedException from LibraryId or a null folder list.
            Validate.AssertNotNull(deviceService);
            _mediaSource = mediaSource;
            _deviceService = deviceService;
        }

        public MediaSource MediaSource
        {
            get { return _mediaSource; }
        }

        /// <summary>
        /// Null when no device is connected; a source other than the device's pictures or videos throws
        /// NotSupportedException only while a device is present.
        /// </summary>
        public IntegerLibraryId LibraryId
        {
            get
            {
                // The id is built from the library kind and the current device's pin, so it is
                // recomputed on every read rather than cached.
                IGallaViaInfo currentDevice = _deviceService.CurrentDevice;
                if (currentDevice != null)
                {
                    switch (_mediaSource)
                    {
                        // Picture and DevicePictures map to the same device picture library, just
                        // as Video and DeviceVideos map to the same video library.
                        case MediaSource.Picture:
                        case MediaSource.DevicePictures:
                            return LibraryIdGenerator.GetDeviceLibraryId(LibraryIdentifier.DevicePicture, currentDevice.Pin);
                        case MediaSource.Video:
                        case MediaSource.DeviceVideos:
                            return LibraryIdGenerator.GetDeviceLibraryId(LibraryIdentifier.DeviceVideo, currentDevice.Pin);
                        default:
                            throw new NotSupportedException();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, for a media source other than the device's pictures or videos.
        /// </summary>
        public ICollection<ILibraryFolder> GetSessionFolders()
        {
            // The folder lists are built fresh on each call from the drives present now, so each
            // call may return a different list.
            switch (_mediaSource)
            {
                case MediaSource.Picture:
                case MediaSource.DevicePictures:
                    return GetBbDevicePictureFolders();
                case MediaSource.Video:
                case MediaSource.DeviceVideos:
                    return GetBbDeviceVideoFolders();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Folders can't be added through this session; false is returned and nothing is recorded.
        /// </summary>
        public bool Add(IntegerMediaId mediaId, IFolderPath folderPath, bool includeSubfolders, bool isShared)
        {
            return false;
        }

        public bool Remove(IntegerMediaId id)
        {
            return false;
        }

        /// <summary>
        /// Has nothing to write, since Add and Remove change nothing.
        /// </summary>
        public void Commit()
        {
        }

        /// <summary>
        /// Lists folders drive by drive in this order: pictures folder, then camera folder, then
        /// downloads folder. Drives that aren't ready are skipped. With no device connected, the
        /// result is an empty list, not null.
        /// </summary>
        private IList<ILibraryFolder> GetBbDevicePictureFolders()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Reading device volumes...");
            IList<ILibraryFolder> list = new List<ILibraryFolder>();
            IGallaViaInfo currentDevice = _deviceService.CurrentDevice;
            if (currentDevice != null)
            {
                foreach (IGallaViaDriveInfo driveInfo in currentDevice.Drives)
                {
                    if (driveInfo.IsReady)
                    {
                        IMediaPaths mediaPaths = driveInfo.MediaPaths;
                        IFolderPath pictureFolderPath = mediaPaths.PictureFolderPath;
                        if (pictureFolderPath.Exists)
                        {
                            list.Add(new LibraryFolder(pictureFolderPath, true));
                        }
                        IFolderPath cameraPictureFolderPath = mediaPaths.CameraPictureFolderPath;
                        // IsAncestor(camera, pictures) is true when the camera folder lies inside
                        // the pictures folder, and the camera folder is then left out. On the SD
                        // card layout, GallaVia\camera and GallaVia\pictures are siblings, so both
                        // are listed.
                        if (cameraPictureFolderPath.Exists && !FolderPath.IsAncestor(cameraPictureFolderPath, pictureFolderPath))
                        {
                            list.Add(new LibraryFolder(mediaPaths.CameraPictureFolderPath, true));
                        }
                        // Only GallaVia10 devices contribute their downloads folder, which may
                        // be null on other layouts.
                        if (currentDevice.DeviceClass == DeviceClassType.GallaVia10)
                        {
                            IFolderPath downloadsFolderPath = mediaPaths.DownloadsFolderPath;
                            if (downloadsFolderPath != null && downloadsFolderPath.Exists)
                            {
                                list.Add(new LibraryFolder(downloadsFolderPath, true));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Mirrors the picture listing: video folder, camera folder unless covered by the video
        /// folder, then GallaVia10 downloads.
        /// </summary>
        private IList<ILibraryFolder> GetBbDeviceVideoFolders()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Reading device volumes...");
            IList<ILibraryFolder> list = new List<ILibraryFolder>();
            IGallaViaInfo currentDevice = _deviceService.CurrentDevice;
            if (currentDevice != null)
            {
                foreach (IGallaViaDriveInfo driveInfo in currentDevice.Drives)
                {
                    if (driveInfo.IsReady)
                    {
                        IMediaPaths mediaPaths = driveInfo.MediaPaths;
                        IFolderPath videoFolderPath = mediaPaths.VideoFolderPath;
                        if (videoFolderPath.Exists)
                        {
                            list.Add(new LibraryFolder(videoFolderPath, true));
                        }
                        IFolderPath cameraVideoFolderPath = mediaPaths.CameraVideoFolderPath;
                        // As in the picture listing, a camera folder inside the video folder is
                        // left out.
                        if (cameraVideoFolderPath.Exists && !FolderPath.IsAncestor(cameraVideoFolderPath, videoFolderPath))
                        {
                            list.Add(new LibraryFolder(cameraVideoFolderPath, true));
                        }
                        if (currentDevice.DeviceClass == DeviceClassType.GallaVia10)
                        {
                            IFolderPath downloadsFolderPath = mediaPaths.DownloadsFolderPath;
                            if (downloadsFolderPath != null && downloadsFolderPath.Exists)
                            {
                                list.Add(new LibraryFolder(downloadsFolderPath, true));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Only defers to the base class; the device service reference is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private readonly MediaSource _mediaSource;
        private IDeviceService _deviceService;
    }
}
