using System;
using CalneVio.Services.FileSystem;
using Xunit;

namespace CalneVio.Tests.Device
{
    /// <summary>
    /// The DFTP file system's mapping between the desktop's device paths and the device's native
    /// paths; needs no device.
    /// </summary>
    public class DftpPathMappingTests
    {
        [Fact]
        public void EncryptedConverterMapsToNativeRemNamesAndBack()
        {
            var converter = new DftpOriginalToNativeEncryptedConverter();

            Assert.Equal("/home/user/music/a.mp3.rem", converter.ConvertTo(@"\\\device\home\user\music\a.mp3"));
            Assert.Equal("/home/user/b.rem", converter.ConvertTo(@"\\\device\home\user\b.rem"));
            Assert.Equal(@"\\\device\home\user\music\a.mp3", converter.ConvertBack("/home/user/music/a.mp3.rem"));
        }

        [Fact]
        public void ConverterRejectsAPathOutsideTheDevice()
        {
            Assert.Throws<ArgumentException>(() => new DftpOriginalToNativeConverter().ConvertTo(@"C:\Users\a.txt"));
        }
    }
}
