using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Device;
using Microsoft.Practices.Unity;
using Torrora.Media.Source;
using Torrora.Media.Source.FilterAssistant;
using Torrora.Media.Sync.SyncProviders;
using Videos;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// Entry point that clients use to reach device events and per-media sync services.
    /// </summary>
    public interface IBBMusicSyncAPI : IDisposable
    {
        /// <summary>
        /// Event emits when the GallaVia device
        /// is connected and its USB port and driver
        /// combination supports GallaVia Media synchronization.
        /// </summary>
        event EventHandler<DeviceStatusEventArgs> DeviceConnected;
        /// <summary>
        /// This event may fire multiple times if a device is not
        /// connected properly.  DeviceInUse is an error which may
        /// indicate that another version of Desktop Manager is
        /// running, and another version of BBMusicSync.exe is locking
        /// up the device.
        /// </summary>
        event EventHandler<FailureEventArgs<UsbFailureInfo>> DeviceConnectionFailed;
        /// <summary>
        /// Event emits when the GallaVia device is first initializing.
        /// </summary>
        event EventHandler DeviceAcquiring;
        /// <summary>
        /// Event emits when the picture settings modification is starting.
        /// clients, especially our UI should handle this Event only STARTS to
        /// change picture destination. Used to display wait cursor and mask
        /// background window
        /// </summary>
        event EventHandler PictureDestinationChanging;
        /// <summary>
        /// Event emits when the video settings modification is starting.
        /// clients, especially our UI should handle this Event only STARTS to
        /// change video destination. Used to display wait cursor and mask
        /// background window
        /// </summary>
        event EventHandler VideoDestinationChanging;

        event EventHandler StartupCompleted;

        /// <summary>
        /// RefreshComplete for any controller (including DestinationController) means 
        /// that the default drives are set correctly, always send an info event about that 
        /// device to the clients.
        /// </summary>
        event EventHandler DefaultDriveSet;

        /// <summary>
        /// Upload feature usage data from desktop and all connected devices and send to server. 
        /// This operation may fail when the server is not available. In the failure case usage data are retained
        /// so next call can restore it.
        /// </summary>
        void UploadProductionUsageData();

        /// <summary>
        /// Gets the IGallaViaInfo for the currently selected GallaVia device.
        /// </summary>
        IGallaViaInfo SelectedDevice { get; }
        /// <summary>
        /// Service for the connected device.
        /// </summary>
        IDeviceService DeviceManager { get; }

        /// <summary>
        /// The nodes of the node-based sync engine.
        /// </summary>
        SyncNodes.NodeRegistry NodeRegistry { get; }

        /// <summary>
        /// Gets an ISyncService, which is a handler of a coordinated
        /// sync service that is capable of obtaining data source
        /// information and refreshing data sources.  This service
        /// will be able to obtain status of refresh, information on
        /// the data source, and information on destination drives.
        /// This service is capable only of operations related to
        /// single data sources.
        /// </summary>
        /// <typeparam name="T">The type of service being retrieved.</typeparam>
        T GetService<T>() where T : class, ISyncService;


        /// <summary>
        /// Coordinator shared by file-system services of type T; the video service uses it to build
        /// its synchronizer.
        /// </summary>
        FsdsServiceCoordinator GetFsdsServiceCoordinator<T>()
            where T : class, IFsdsService;

        /// <summary>
        /// Gets all of the music sources of the default data source provider.
        /// </summary>
        /// <returns>All of the music sources of the default data source provider,
        ///     along with the status for that source.</returns>
        IEnumerable<KeyValuePair<MediaSource, DataSourceStatus>> GetMusicSources();

        /// <summary>
        /// Refreshes each content type according to the values of <paramref name="controllerArgs"/>.
        /// One common use is to refresh the data source after a new setting, with all of the 
        /// syncs refreshed as a group and monitored under one event.
        /// </summary>
        /// <param name="controllerArgs">The argument that specifies how to
        ///     refresh the Controller instances as a group.  This allows the multi-targeted
        ///     API to still work with only one event to monitor.</param>
        void RefreshControllers(RefreshControllerArgs controllerArgs);

        /// <summary>
        /// See IAutoSync class.
        /// </summary>
        event EventHandler AutoSyncConfirm;

        /// <summary>
        /// See IAutoSync class.
        /// </summary>
        event EventHandler AutoSyncOverflow;

        /// <summary>
        /// Raised when the device is removed.
        /// </summary>
        event EventHandler DeviceDisconnected;

        /// <summary>
        /// Starts or re-starts the synchronization API components, setting the UnityContainer
        /// instance that this instance should reference.
        /// </summary>
        /// <param name="unityContainer">The UnityContainer instance that should be
        /// used for obtaining references to all service instances.</param>
        /// <param name="localizedStrings">Localized strings</param>
        void Startup(IUnityContainer unityContainer, LocalizedStrings localizedStrings);

        /// <summary>
        /// May throw; VideoSyncService catches that during startup and reports a refresh failure.
        /// </summary>
        IVideoTranscoderServicePool GetVideoTranscoderServicePool();
        /// <summary>
        /// Registry of device memory information.
        /// </summary>
        MemoryRegistry MemoryRegistry { get; }
    }
}
