/*
 * Checks how devices judge media and failures. DeviceCapability rates extensions and encodings and
 * keeps a status per track, and building one does not touch its static defaults. UsbFailureInfo
 * maps error codes and device classes to a reason and a Language text. DeviceTrackPathAssigner
 * files tracks under album artist and album folders on the device.
 */
using System;
using System.IO;
using CalneVio.Common.Resources;
using CalneVio.Services.Device;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Device.Support;
using Torrora.Media.Music;
using Xunit;

namespace CalneVio.Tests.MediaFormat
{
    public class MediaDeviceTests
    {
        [Fact]
        public void DeviceCapabilityRatesTracksByExtensionProtectionAndEncoding()
        {
            var capability = DeviceCapability.Default;
            // The extension check ignores case and a leading dot: ".MP3" and "m4p" are both read.
            Assert.Equal(MediaItemStatusDestination.Supported, capability.IsSupportedMusicExtension(".MP3"));
            Assert.Equal(MediaItemStatusDestination.Drm, capability.IsSupportedMusicExtension("m4p"));
            Assert.Equal(MediaItemStatusDestination.CannotPlay, capability.IsSupportedMusicExtension("ogg"));
            // Encodings are given as a comma list: "alac" alone is rated AlacUnsupported, while
            // "alac,mp4a" is rated Supported.
            Assert.Equal(MediaItemStatusDestination.AlacUnsupported, capability.IsSupportedTrackEncoding("alac"));
            Assert.Equal(MediaItemStatusDestination.Supported, capability.IsSupportedTrackEncoding("alac,mp4a"));

            var track = new MusicTrack { Id = new IntegerTrackId(5), HasDRM = true };
            track.FilePath = new FilePath(Path.Combine(Path.GetTempPath(), "song.m4a"));
            // An .m4a file whose HasDRM is true is rated Drm.
            capability.UpdateMediaItemStatus(track);
            Assert.Equal(MediaItemStatusDestination.Drm, track.LastKnownDestinationStatus);

            // The status is kept per item, so a later change to the track is not looked at again.
            track.HasDRM = false;
            capability.UpdateMediaItemStatus(track);
            Assert.Equal(MediaItemStatusDestination.Drm, track.LastKnownDestinationStatus);
        }

        [Fact]
        public void ReadingEmptyLeavesTheDefaultTranscodeSettingAlone()
        {
            var none = new string[0];
            // The instance is thrown away. The test only checks that building one with empty lists
            // and zeros leaves Empty set and DefaultIsTranscodeEnabled false.
            new DeviceCapability(none, none, none, none, none, new SupportedVideoSettings(), new SupportedAudioSettings(), 0, 0, false, false, false, new VersionInfo());

            Assert.NotNull(DeviceCapability.Empty);
            Assert.False(DeviceCapability.DefaultIsTranscodeEnabled);
        }

        [Fact]
        public void UsbFailuresMapToTheirReasonAndMessage()
        {
            var timeout = new UsbFailureInfo(DeviceClassType.Tablet);
            // DataTransferTimeout maps to ConnectionError, which counts as a general connection
            // error with the UsbConnectionError text.
            timeout.SetFailureReasonFromErrorCode(DeviceAcquireResult.DataTransferTimeout);
            Assert.Equal(UsbFailureReason.ConnectionError, timeout.Reason);
            Assert.True(UsbFailureMessages.IsGeneralConnectionError(new FailureEventArgs<UsbFailureInfo>(timeout)));
            Assert.Equal(Language.UsbConnectionError, UsbFailureMessages.GetReason(new FailureEventArgs<UsbFailureInfo>(timeout)));

            var tabletFull = new UsbFailureInfo(DeviceClassType.Tablet) { Reason = UsbFailureReason.MediaCardFull };
            var phoneFull = new UsbFailureInfo { Reason = UsbFailureReason.MediaCardFull };
            Assert.False(UsbFailureMessages.IsGeneralConnectionError(new FailureEventArgs<UsbFailureInfo>(phoneFull)));
            // The same MediaCardFull reason gives TabletDriveIsFull for a Tablet and
            // MediaCardFullOnConnect for the parameterless info, and for that info it is not a
            // general connection error.
            Assert.Equal(Language.TabletDriveIsFull, UsbFailureMessages.GetReason(new FailureEventArgs<UsbFailureInfo>(tabletFull)));
            Assert.Equal(Language.MediaCardFullOnConnect, UsbFailureMessages.GetReason(new FailureEventArgs<UsbFailureInfo>(phoneFull)));

            // Setting the reason for no drives found overwrites the MediaCardFull set before.
            phoneFull.SetReasonForNoDrivesFound(DeviceClassType.GallaVia);
            Assert.Equal(UsbFailureReason.NoDrivesFound, phoneFull.Reason);
        }

        [Fact]
        public void DeviceTracksAreFiledUnderArtistAndAlbumFolders()
        {
            var musicFolder = new FolderPath(Path.Combine(TempFolderFileSystem.CreateFolder(), "music"));
            var assigner = new DeviceTrackPathAssigner("Unknown Music", musicFolder, new MusicTrackFileIdentityDetector());
            // Builds a track by "Band" on the given album, adds it to the album's tracks, and asks
            // where it goes on the device.
            Func<string, string, IFullPath> place = (album, file) =>
            {
                var track = new MusicTrack { Id = new IntegerTrackId(1), AlbumArtist = new MusicArtist("Band"), Album = new MusicAlbum(album, "Band") };
                track.FilePath = new FilePath(Path.Combine(Path.GetTempPath(), file));
                ((MusicAlbum)track.Album).AddTrack(track, true);
                return assigner.GetPathOnDevice(track, true);
            };

            // "Record." becomes the folder "Record_" with its trailing dot swapped for an
            // underscore. The album "Unknown" goes under the "Unknown Music" name given to the
            // assigner.
            Assert.Equal(musicFolder.Combine<IFilePath>("Band", "Record_", "Song.mp3"), place("Record.", "Song.mp3"));
            Assert.Equal(musicFolder.Combine<IFilePath>("Band", "Unknown Music", "Other.wma"), place("Unknown", "Other.wma"));
        }
    }
}
