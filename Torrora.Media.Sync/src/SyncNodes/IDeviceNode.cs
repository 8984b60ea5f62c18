/*
 * Extends INode for a device with the device info, its work scheduler, memory info, media paths
 * and import paths, and lookups of the camera and import folder for a media source. It adds power
 * status, last sync time and two camera-initialization flags. Events accompany import path setup
 * and change, last sync time updates, power status changes and power level increases.
 * DevicePowerLevel and LastSyncTime are nullable, so an absent value is null rather than zero.
 */
using Torrora.Application.Utilities.Constants;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Device;
using Torrora.Media.Import;
using System;
using Torrora.Common.Filesystem;
using Media = Torrora.Media.DataAccess.DbHelper;

namespace Torrora.Media.Sync.SyncNodes
{
    public interface IDeviceNode : INode
    {
        IWorkScheduler WorkScheduler { get; }
        MemoryInfo MemoryInfo { get; }
        IGallaViaInfo Device { get; }
        MediaPaths MediaPaths { get; }

        #region Other set/get properties

        ImportPaths ImportPaths { get; }
        #endregion
        #region Events
        event EventHandler ImportPathsInitialized;
        event EventHandler<ImportPathChangedEventArgs> ImportPathChanged;
        IFolderPath GetDeviceCameraPath(MediaSource mediaSource);
        IFolderPath GetImportPath(MediaSource mediaSource);
        #endregion

        #region Events

        bool DeviceHasPower { get; }

        uint? DevicePowerLevel { get; }
        #endregion
        
        DateTime? LastSyncTime { get; set; }

        event EventHandler LastSyncTimeUpdated;


        /// <summary>
        /// Determines whether the video camera folder needs initialization on device connect.
        /// </summary>
        bool VideoCameraImportNeedsInitialized { get; set; }

        /// <summary>
        /// Determines whether the picture camera folder needs initialization on device connect.
        /// </summary>
        bool PictureCameraImportNeedsInitialized { get; set; }

        event EventHandler DevicePowerStatusChanged;

        event EventHandler DevicePowerLevelIncreased;

    }
}
