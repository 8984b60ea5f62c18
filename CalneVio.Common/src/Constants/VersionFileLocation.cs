/*
 * Relative names of a loader executable, a folder and driver files. In these regular literals each
 * doubled backslash stands for one path separator, and the serial and USB drivers each have a
 * plain file and an _AMD64 file.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class VersionFileLocation
    {
        public const string AppLoaderExe = "Loader.exe";
        public const string DirectoryNameResearchInMotion = "Example Vendor";
        public const string USBSerialDriver64 = "Modem Drivers\\TorroraSerial_AMD64.sys";
        public const string USBSerialDriver = "Modem Drivers\\TorroraSerial.sys";
        public const string USBDriver64 = "USB Drivers\\TorroraUsb_AMD64.sys";
        public const string USBDriver = "USB Drivers\\TorroraUsb.sys";
        public const string TabletDriver = "BBBI Drivers\\tablet.dll";
    }
}
