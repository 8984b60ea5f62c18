/*
 * Checks the device media source: an item id generated from a path with the internal flag set
 * reads back as internal and one with the flag cleared reads back as a card item, for one path
 * whose drive-stripped hash is negative and one whose hash is positive; and a detector built for
 * DevicePictures creates a DevicePictureDataSource.
 */
using System.IO;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Source.Device;
using Xunit;

namespace CalneVio.Tests.MediaSources
{
    public class DeviceSourceTests
    {
        [Fact]
        public void DeviceMemoryItemIsToldApartFromACardItemWhateverTheSignOfItsPathHash()
        {
            // About half of all paths hash to a negative number; both kinds are taken.
            var paths = Enumerable.Range(0, 100).Select(i => new FilePath(Path.Combine(Path.GetTempPath(), "Pictures", "photo" + i + ".jpg"))).ToList();
            // First throws if none of the hundred paths has a hash of the sign asked for, which
            // fails the test instead of testing one sign twice.
            var negative = paths.First(p => p.RemovedDriveQualification().GetHashCode() < 0);
            var positive = paths.First(p => p.RemovedDriveQualification().GetHashCode() > 0);

            foreach (var path in new[] { negative, positive })
            {
                Assert.True(DeviceItemHelper.IsInternal(DeviceItemHelper.GenerateDeviceItemId(path, true)));
                Assert.False(DeviceItemHelper.IsInternal(DeviceItemHelper.GenerateDeviceItemId(path, false)));
            }
        }

        [Fact]
        public void DevicePicturesDetectorCreatesItsDataSource()
        {
            // The sync engine's device node registers its detectors under the device names.
            var detector = new DeviceDataSourceDetector(null, MediaSource.DevicePictures, null, null);

            Assert.IsType<DevicePictureDataSource>(detector.CreateDataSource());
        }
    }
}
