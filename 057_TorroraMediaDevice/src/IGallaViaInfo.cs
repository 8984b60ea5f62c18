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
    }



}
