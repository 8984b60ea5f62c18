using CalneVio.Services.Device;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Common;

using System;
using System.Collections.Generic;

using Torrora.Media.Transport;

namespace Torrora.Media.Device
{
    public enum DeviceAppStatus
    {
        NotInstalled,
        UnsupportedVersion,
        SupportedVersion,
        // Names the media sync engine (Torrora.Media.Sync) uses.
        Ok = SupportedVersion, MustUpdate = UnsupportedVersion,
    }

    /// <summary>
    /// The device may be known but not connected, so drive-related members can be empty.
    /// </summary>
    public interface IGallaViaInfo: IDisposable
    {
        IGallaViaDriveInfo CurrentDrive { get; set; }
        DeviceSettings Settings { get; }
        /// <summary>
        /// Settings files on the machine are named after this pin in hex.
        /// </summary>
        uint Pin { get; }
        string ModelName { get; }
        string FriendlyName { get; }
        VersionInfo JavaAppsVersion { get; }
        bool IsEncrypted { get; }
        DeviceCapability Capability { get; }
        IEnumerable<IGallaViaDriveInfo> Drives { get; }
        uint? VendorId { get; }
        string ModelNumber { get; }
        DeviceClassType DeviceClass { get; }

        void CreateDeviceCapabilityTable();
        bool HasInternalDrive();
        /// <summary>
        /// Implementations should skip the write when nothing has changed.
        /// </summary>
        void SaveSettingsIfChanged();
        bool IsPathOnGallaVia(IFullPath path);

        bool AreCameraPicturesDiscoverable { get; }
        bool AreCameraVideosDiscoverable { get; }

        /// <summary>The device this information is about.</summary>
        IDevice AssociatedDevice { get; }

        /// <summary>Whether this is the device the user has selected.</summary>
        bool IsActive { get; set; }

        /// <summary>Whether the device's storage is connected (its drives are read).</summary>
        bool IsTransportAvailable { get; }

        /// <summary>Reads the device's drives; false when it was already connected.</summary>
        bool Connect();

        /// <summary>Releases the device's drives; false when it was not connected.</summary>
        bool Disconnect();

        // Members the media sync engine's device node (Torrora.Media.Sync) uses.
        event EventHandler DeviceActive;
        event EventHandler DeviceInactive;
        event EventHandler DeviceConnected;
        event EventHandler DeviceDisconnected;
        event EventHandler TransportAvailable;
        event EventHandler TransportUnavailable;
        event EventHandler<DeviceStatusEventArgs> TransportFailed;
        IGallaViaDriveInfo UnifiedDrive { get; }
        IFolderPath UnifiedFolderPath { get; }
        CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient MetaDataService { get; }
        // The device's thumbnails (the media sources' device libraries, Torrora.Media.Source).
        Torrora.Media.IThumbnailService ThumbnailService { get; }
        long SmallFileCopyThreshold { get; }
        bool IsSdCardPresent { get; }
        bool TryInitializeDrives();
    }



}
