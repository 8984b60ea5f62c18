using System;
using System.Collections.Generic;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Device.Support;
using Torrora.Media.Music;

namespace Torrora.Media.Device
{
    public class DeviceCapability : ICapability
    {
        private readonly IList<string> _supportedTrackExtensions;
        private readonly IList<string> _unsupportedDrmTrackExtensions;
        private readonly IList<string> _unsupportedTrackEncodings;
        private readonly DeviceScreenDimensions _deviceScreenDimensions;
        private readonly IList<string> _supportedPictureExtensions;
        private readonly IList<string> _supportedVideoExtensions;
        private readonly SupportedVideoSettings _supportedVideoSettings;
        private readonly SupportedAudioSettings _supportedAudioSettings;
        private readonly bool _isDeviceScreenRotatable;
        private readonly bool _isPictureOptimizationSupported;
        private readonly VersionInfo _javaAppsVersion;
        private readonly object _statusLock = new object();
     
        private readonly IDictionary<IMediaRef, MediaItemStatusDestination> _mediaItemStatus;

        /// <summary>
        /// Static, so every new DeviceCapability overwrites the value seen by all instances through
        /// DefaultIsTranscodeEnabled; Empty writes back the value it reads.
        /// </summary>
        private static bool _defaultIsTranscodeEnabled;

        private bool _checkMediaItemExists = true;

        /// <summary>
        /// Create MediaCapability instance based on selected device
        /// </summary>
        /// <param name="unsupported">A collection of un-supported file extensions</param>
        /// <param name="supported">A collection of supported file extensions</param>
        /// <param name="unsupportedEncodings">A collection of un-supported encodings</param>
        /// <param name="supportedPictureExtensions">A collection of supported picture extensions</param>
        /// <param name="supportedVideoExtensions">A collection of supported video extensions</param>
        /// <param name="supportedVideoSettings">Supported video settings for the device</param>
        /// <param name="supportedAudioSettings"> </param>
        /// <param name="isDeviceScreenRotatable">Indicates if screen is rotatble</param>
        /// <param name="defaultIsTranscodeEnabled">Custom defaults for device-specific transcode on/off.</param>
        /// <param name="isPictureOptimizationSupported">Check if the picture optimization is enabled or disabled</param>
        /// <param name="screenHeight">The height of the device screen.</param>
        /// <param name="screenWidth">The width of the device screen.</param>
        /// <param name="javaAppsVersion">Version of java</param>
        public DeviceCapability(IList<string> unsupported, IList<string> supported, IList<string> unsupportedEncodings,
                                IList<string> supportedPictureExtensions, IList<string> supportedVideoExtensions,
                                SupportedVideoSettings supportedVideoSettings, SupportedAudioSettings supportedAudioSettings,
                                int screenHeight, int screenWidth, bool isDeviceScreenRotatable, bool defaultIsTranscodeEnabled, bool isPictureOptimizationSupported, VersionInfo javaAppsVersion)
        {
            // Each list is copied, so later changes to the caller's lists do not affect the checks
            // made here.
            _unsupportedDrmTrackExtensions = new List<string>(unsupported);
            _supportedTrackExtensions = new List<string>(supported);
            _unsupportedTrackEncodings = new List<string>(unsupportedEncodings);
            _supportedPictureExtensions = new List<string>(supportedPictureExtensions);
            _supportedVideoExtensions = new List<string>(supportedVideoExtensions);
            _supportedVideoSettings = supportedVideoSettings;
            _supportedAudioSettings = supportedAudioSettings;
            _deviceScreenDimensions = new DeviceScreenDimensions(screenHeight, screenWidth);
            _isDeviceScreenRotatable = isDeviceScreenRotatable;
            // This writes the shared static field; the last instance constructed decides the
            // default for everyone.
            _defaultIsTranscodeEnabled = defaultIsTranscodeEnabled;
            _javaAppsVersion = javaAppsVersion;
            // Initialize the device support for picture optimization
            _isPictureOptimizationSupported = isPictureOptimizationSupported;
            // Cached list of media item statuses
            _mediaItemStatus = new Dictionary<IMediaRef, MediaItemStatusDestination>();
        }

        /// <summary>
        /// Get the supported track extensions collection
        /// </summary>
        public IList<string> SupportedTrackExtensions { get { return _supportedTrackExtensions; } }

        /// <summary>
        /// Returns dimensions of device screen.
        /// </summary>
        public DeviceScreenDimensions PrimaryScreenDimensions { get { return _deviceScreenDimensions; } }

        /// <summary>
        /// Gets a value indicating whether the device is able to scale bitmaps while displaying.
        /// </summary>
        public bool IsScaledBitmapSupported
        {
            // False only for version 4.2 exactly; for example 4.3 or 5.2 give true.
            get { return _javaAppsVersion.MajorVersion != 4 || _javaAppsVersion.MajorRevision != 2; }
        }

        /// <summary>
        /// Gets an empty device capability instance.
        /// </summary>
        public static DeviceCapability Empty
        {
            // Reading this property passes the current DefaultIsTranscodeEnabled back, so the
            // shared default is left as it was.
            get { return new DeviceCapability(new List<string>(), new List<string>(), new List<string>(), new List<string>(), new List<string>(), new SupportedVideoSettings(), new SupportedAudioSettings(), 0, 0, false, DefaultIsTranscodeEnabled, false, new VersionInfo()); }
        }

        /// <summary>
        /// Creates default device capability instance.
        /// </summary>
        public static DeviceCapability Default
        {
            get
            {
                return
                    new DeviceCapability(ConstantFileExtensions.DrmExtensions, ConstantFileExtensions.SupportedExtensionByVersion[0, 1],
                                         Constants.UnsuspportedEncodingsByVersion[0, 1], ConstantFileExtensions.SupportedPictureExtensions, ConstantFileExtensions.SupportedVideoExtensions,
                                         new SupportedVideoSettings
                                             {
                                                 SupportedDeviceExtensions = ConstantFileExtensions.SupportedVideoExtensions, 
                                                 HighBitrate = 1500000,
                                                 LowBitrate = 1500000,
                                                 MaxFps = 24,
                                                 TranscodeTargetVideoHeight = 0, 
                                                 TranscodeTargetVideoWidth = 0,
                                                 MaxSupportedVideoHeight = 0,
                                                 MaxSupportedVideoWidth = 0,
                                                 SupportedFourCcCodes= Constants.DefaultFourCcCodesThatDoNotRequireTranscoding
                                             },
                                         new SupportedAudioSettings{ NumberOfAudioChannels = 2},                                             
                                         240, 320, false, DefaultIsTranscodeEnabled, true, new VersionInfo());
            }
        }

        /// <summary>
        /// Get video settings
        /// </summary>
        public SupportedVideoSettings VideoSettings { get { return _supportedVideoSettings; } }

        /// <summary>
        /// Get audio settings
        /// </summary>
        public SupportedAudioSettings AudioSettings { get { return _supportedAudioSettings; } }

        /// <summary>
        /// Gets or sets a value indicating whether media files that are
        /// not playlist members should be checked for file existence.
        /// </summary>
        public bool CheckMediaItemExists
        {
            get { return _checkMediaItemExists; }
            set { _checkMediaItemExists = value; }
        }

        /// <summary>
        /// Is Screen Rotatable
        /// </summary>
        public bool IsDeviceScreenRotatable { get { return _isDeviceScreenRotatable; } }

        /// <summary>
        /// It shows if the picture optimization is personalized as supported or not
        /// </summary>
        public bool IsPictureOptimizationSupported { get { return _isPictureOptimizationSupported; } }
        
        /// <summary>
        /// Get a value indicating if BB thumbnails are supported for pictures
        /// </summary>
        public bool IsBbThumbsSupportedForPictures
        {
            // Half-open range: 4.3 is included and 6.0 is excluded.
            get { return _javaAppsVersion >= new VersionInfo("4.3") && _javaAppsVersion < new VersionInfo("6.0"); }
        }

        /// <summary>
        /// Get a value indicating if BB thumbnails are supported for music
        /// </summary>
        public bool IsBbThumbsSupportedForMusic
        {
            // Unlike pictures, there is no upper version bound for music.
            get { return (_javaAppsVersion >= new VersionInfo("4.3")); }
        }

        /// <summary>
        /// Gets the default value for IsTranscodeEnabled. Default
        /// value is false unless overridden in device capability.
        /// </summary>
        public static bool DefaultIsTranscodeEnabled
        {
            get { return _defaultIsTranscodeEnabled; }
        }

        /// <summary>
        /// Updates the status of a media item.
        /// </summary>
        /// <param name="item">Item to be updated.</param>
        public void UpdateMediaItemStatus(IMediaItem item)
        {
            MediaItemStatusDestination status;
            IMediaRef id = item.Id;
            // A cached NotYetDetermined entry counts as a miss, so such items are evaluated again
            // on every call.
            bool cached = TryGetStatus(id, out status) && status != MediaItemStatusDestination.NotYetDetermined;

            // Items that are neither music tracks nor FSDS files are left untouched and are not
            // cached.
            if (item is IMusicTrack)
            {
                var track = (IMusicTrack)item;

                if (cached)
                {
                    track.LastKnownDestinationStatus = status;
                }
                else
                {
                    track.LastKnownDestinationStatus = IsSupportedTrackFormat(track);
                    // The verdict is cached from the value just assigned to the item, so the
                    // assignment must come before this call.
                    CacheStatus(id, track);
                }
            }
            else if (item is IFsdsFileItem)
            {
                var fsdsFileItem = (IFsdsFileItem)item;

                if (cached)
                {
                    fsdsFileItem.LastKnownDestinationStatus = status;
                }
                else
                {
                    fsdsFileItem.LastKnownDestinationStatus = IsSupportedFsdsFile(fsdsFileItem);
                    CacheStatus(id, fsdsFileItem);
                }
            }
        }

        /// <summary>
        /// Attempts to get a cached status for an item.
        /// </summary>
        /// <param name="id">MediaId of item being updated.</param>
        /// <param name="status">Status of the specified item.</param>
        /// <returns>
        /// True if the cache contained the specified status. False otherwise.
        /// </returns>
        private bool TryGetStatus(IMediaRef id, out MediaItemStatusDestination status)
        {
            lock (_statusLock)
            {
                // The lock keeps dictionary access consistent across threads, but the read and the
                // later write are separate locks, so two threads can both evaluate the same item
                // and the last write wins.
                return _mediaItemStatus.TryGetValue(id, out status);
            }
        }

        /// <summary>
        /// Cache an item's status.
        /// </summary>
        /// <param name="id">MediaId of item being added to the cache.</param>
        /// <param name="itemStatus">Status of the specified item.</param>
        private void CacheStatus(IMediaRef id, IMediaItemStatus itemStatus)
        {
            lock (_statusLock)
            {
                // The indexer overwrites an existing entry instead of throwing on a duplicate key.
                _mediaItemStatus[id] = itemStatus.LastKnownDestinationStatus;
            }
        }

        /// <summary>
        /// Checks whether FSDS file can be stored on device
        /// </summary>
        /// <param name="fileItem">File to be checked</param>
        private MediaItemStatusDestination IsSupportedFsdsFile(IFsdsFileItem fileItem)
        {
            // Only the extension is checked for FSDS files; there is no DRM or encoding check.
            MediaItemStatusDestination extension = IsSupportedFsdsExtension(fileItem.Location.FileExtension);

            // if in the supported media extension - return
            if (extension != MediaItemStatusDestination.Supported)
            {
                return extension;
            }

            return MediaItemStatusDestination.Supported;
        }

        /// <summary>
        /// Check if track can be stored on the device
        /// </summary>
        /// <param name="track">Track to be checked</param>
        private MediaItemStatusDestination IsSupportedTrackFormat(IMusicTrack track)
        {
            // check the media extension
            MediaItemStatusDestination extension = IsSupportedMusicExtension(track.Location.FileExtension);

            // if in the supported media extension - return
            if (extension != MediaItemStatusDestination.Supported)
            {
                return extension;
            }

            // check HasDrm 
            if (track.HasDRM == true)
            {
                return MediaItemStatusDestination.Drm;
            }

            // A track whose encoding is null counts as supported.
            return IsSupportedTrackEncoding(track.Encoding);
        }

        /// <summary>
        /// Verify that a track's encoding format is supported.
        /// </summary>
        public MediaItemStatusDestination IsSupportedTrackEncoding(string encoding)
        {
            var status = MediaItemStatusDestination.Supported;

            // The list is comma-separated, and entries are compared uppercased and untrimmed, so "
            // ALAC" with a leading space counts as supported. The unsupported list must therefore
            // hold uppercase entries.
            if (encoding != null)
            {
                string[] encodings = encoding.Split(new[] {','});

                // The first supported entry makes the whole track supported and stops the loop.
                // For example, "ALAC,AAC" gives Supported if "AAC" is not in the unsupported list.
                foreach (string enc in encodings)
                {
                    if (_unsupportedTrackEncodings.Contains(enc.ToUpper()))
                    {
                        // Once an earlier entry was unsupported, any later unsupported entry gives
                        // the generic UnsupportedEncoding, so "ALAC" is reported only when it is
                        // the first entry. For example, "ALAC,XYZ" with both listed gives
                        // UnsupportedEncoding.
                        if (status != MediaItemStatusDestination.Supported)
                        {
                            status = MediaItemStatusDestination.UnsupportedEncoding;
                        }
                        else if (enc.ToUpper() == "ALAC")
                        {
                            status = MediaItemStatusDestination.AlacUnsupported;
                        }
                        else
                        {
                            status = MediaItemStatusDestination.UnsupportedEncoding;
                        }
                    }
                    else
                    {
                        status = MediaItemStatusDestination.Supported;
                        break;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Checks if the extension is supported.
        /// </summary>
        /// <param name="fileExtension">File extension to check.</param>
        /// <returns>The support status of the extension.</returns>
        public MediaItemStatusDestination IsSupportedMusicExtension(string fileExtension)
        {
            // The original, non-normalized argument is used for the "nul" check, and a null
            // fileExtension throws there.
            string extension = FilePathExtensions.NormalizeExtension(fileExtension);
            
            // if the file has no media extension, we don't know whether a device would support it, yet it will not be kicked out
            if (fileExtension.Equals("nul"))
            {
                return MediaItemStatusDestination.NotYetDetermined;
            }
            
            // The supported list is checked first, so an extension that appears in both lists is
            // reported as Supported.
            if (_supportedTrackExtensions.Contains(extension))
            {
                return MediaItemStatusDestination.Supported;
            }

            if (_unsupportedDrmTrackExtensions.Contains(extension))
            {
                return MediaItemStatusDestination.Drm;
            }

            return MediaItemStatusDestination.CannotPlay;
        }

        /// <summary>
        /// Checks if the extension is supported.
        /// </summary>
        /// <param name="fileExtension">File extension to check.</param>
        public MediaItemStatusDestination IsSupportedFsdsExtension(string fileExtension)
        {
            string extension = FilePathExtensions.NormalizeExtension(fileExtension);

            // The DRM list checked here is the same list used for music tracks.
            if (_supportedPictureExtensions.Contains(extension) || _supportedVideoExtensions.Contains(extension))
            {
                return MediaItemStatusDestination.Supported;
            }

            if (_unsupportedDrmTrackExtensions.Contains(extension))
            {
                return MediaItemStatusDestination.Drm;
            }

            return MediaItemStatusDestination.CannotPlay;
        }
    }
}
