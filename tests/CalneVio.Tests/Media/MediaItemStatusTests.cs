/*
 * Pins down how MusicTrack folds its separate destination, existence, source and transform
 * statuses into one LastKnownStatus. As each is set in turn, the result follows the destination,
 * then the existence, then the source status. A not-found status given to InitializeStatus is
 * reported back even though a destination status is set. A transform status counts only under the
 * OverrideDevice policy, where its reason string picks the result.
 */
using Torrora.Media;
using Torrora.Media.Music;
using Xunit;

namespace CalneVio.Tests.Media
{
    public class MediaItemStatusTests
    {
        [Fact]
        public void TrackStatusFollowsSourceExistenceAndDestination()
        {
            var track = new MusicTrack();
            // A new track with nothing set reports UNKNOWN.
            Assert.Equal(MediaItemStatus.UNKNOWN, track.LastKnownStatus);

            track.LastKnownDestinationStatus = MediaItemStatusDestination.UnsupportedAppleLossless;
            Assert.Equal(MediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE, track.LastKnownStatus);

            track.LastKnownExistenceStatus = MediaItemStatusExistence.UncFileNotFound;
            Assert.Equal(MediaItemStatus.UNCFILENOTFOUND, track.LastKnownStatus);

            track.LastKnownSourceStatus = MediaItemStatusSource.Unsupported;
            Assert.Equal(MediaItemStatus.UNSUPPORTED, track.LastKnownStatus);
        }

        [Fact]
        public void AStoredNotFoundStatusResolvesBackToItself()
        {
            var track = new MusicTrack { LastKnownDestinationStatus = MediaItemStatusDestination.UnsupportedAppleLossless };
            // The stored FILENOTFOUND wins over the UnsupportedAppleLossless destination that
            // would otherwise give APPLE_LOSSLESS_AUDIO_FILE.
            track.InitializeStatus(MediaItemStatus.FILENOTFOUND);
            Assert.Equal(MediaItemStatus.FILENOTFOUND, track.LastKnownStatus);

            track.InitializeStatus(MediaItemStatus.UNCFILENOTFOUND);
            Assert.Equal(MediaItemStatus.UNCFILENOTFOUND, track.LastKnownStatus);
        }

        [Fact]
        public void OverridingPolicyReadsTheTransformAndItsReason()
        {
            var track = new MusicTrack { LastKnownDestinationStatus = MediaItemStatusDestination.Supported };
            track.LastKnownTransformStatus = MediaItemStatusTransform.Unsupported;
            track.UnsupportedTransformReason = "HasAC3Audio";
            // Under the default policy the Unsupported transform is ignored and the Supported
            // destination decides.
            Assert.Equal(MediaItemStatus.SUPPORTED, track.LastKnownStatus);

            track.TransformPolicy = MediaItemStatusTransformPolicy.OverrideDevice;
            // The HasAC3Audio reason maps to AC3, while the drmvideo reason gives plain
            // UNSUPPORTED.
            Assert.Equal(MediaItemStatus.AC3, track.LastKnownStatus);
            track.UnsupportedTransformReason = "drmvideo";
            Assert.Equal(MediaItemStatus.UNSUPPORTED, track.LastKnownStatus);
        }
    }
}
