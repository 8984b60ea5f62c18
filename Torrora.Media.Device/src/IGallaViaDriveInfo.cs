using System;
using System.Linq;

using Torrora.Media.Transport;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Media.Device
{
    /// <summary>
    /// The numbers are set explicitly, so keep them stable if the values are stored or compared as
    /// integers.
    /// </summary>
    public enum GallaViaDriveState
    {
        MissingOrDisabledSdcard = 0,
        InvalidDriveLocation = 1,
        Enabled = 2,
        AccessDeniedToDrive = 3
    }

    public interface IGallaViaDriveInfo : IDriveInfo, IDisposable
    {
        /// <summary>
        /// This is the per-drive settings store, saved to the drive and a subset to the machine.
        /// </summary>
        DriveSettings Settings { get; set; }
        long ReservedSpace { get; set; }
        GallaViaDriveState State { get; set; }
        bool Internal { get; }
        /// <summary>
        /// This is expected to reflect DriveSettings.IsComplete, which is true once a reserved
        /// space is stored.
        /// </summary>
        bool SettingsComplete { get; }
        bool RequiresBbThumbsDriveDb { get; set; }
        bool RequiresBbThumbsTimeZoneOffset { get; set; }

        // DriveInterruption event fires when content drive is disabled unexpectedly (powered off) or 
        // GallaVia device is unplugged from external card reader.
        event EventHandler<InterruptibleFileSystemEventData> DriveInterruption;
        bool IsContentStore { get; }
        void RefreshAfterMediaDeletion();

        /// <summary>
        /// Encryption is an issue when the encryption key was removed after content has been placed on the card. It is still possible to 
        /// read the content but there is a new encryption key on the card for encrypting new content.
        /// </summary>
        bool IsContentEncryptedAndInaccessible { get; }

        /// <summary>
        /// This is the minimum reserved space. It should not be edited by the application because it will change over time.
        /// </summary>
        long MinimumReservedSpace { get; }

        /// <summary>
        /// True if encryption is on. 
        /// </summary>
        bool IsEncryptionOn { get; } 

        /// <summary>
        /// True encryption is on for media. 
        /// </summary>
        bool IsMediaEncryptionOn { get; }
    }    
}
