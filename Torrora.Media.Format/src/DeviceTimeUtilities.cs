using System;
using Torrora.Common.Filesystem;
using Torrora.Media.Format.BBThumbsMetadata;

namespace Torrora.Media.Format
{
    static internal class DeviceTimeUtilities
    {
        /// <summary>
        /// Milliseconds since 1970, rounded to the nearest whole second. For example,
        /// 15,234,567,890 ticks past 1970 gives 1,523,456 ms, which becomes 1,523,000. Math.Round
        /// rounds halves to even, so 2,500 ms becomes 2,000.
        /// </summary>
        public static long GetJavaTime(DateTime time)
        {
            var returnValue = time.Ticks - MetaDataConstants.JanFirst1970Ticks;

            // strip off the ms from the ticks 
            returnValue /= 10000;
            var doubleinterim = (double)returnValue;
            doubleinterim /= 1000;
            doubleinterim = Math.Round(doubleinterim) * 1000;
            returnValue = (long)doubleinterim;

            return returnValue;
        }

        public static ulong GetJavaStyleLastModified(IFilePath file)
        {
            var utcDateTime = file.FileSystemInfo.LastWriteTimeUtc;
            var timeToReturn = GetJavaTime(utcDateTime);
            timeToReturn = AdjustForDeviceCalculatedUtc(timeToReturn);
            return (ulong)timeToReturn;
        }

        private static long AdjustForDeviceCalculatedUtc(long utcTime)
        {
            // we need to adjust the value because the device is using the
            // date time to calculate the UTC itself
            // so we want our value to equal the the device value
            var offset = DateTime.Now.IsDaylightSavingTime() ? 3600000 : 0;
            utcTime += offset;
            return utcTime;
        }

        public static int GetCurrentTimeZoneRawOffset()
        {
            var timeZone = TimeZone.CurrentTimeZone;
            var offsetFromNow = timeZone.GetUtcOffset(DateTime.Now);

            // Milliseconds east of UTC. For example, UTC+5:30 gives 19,800,000.
            var offset = offsetFromNow.Hours*3600000 + offsetFromNow.Minutes*60000;
            // While daylight saving is active, an hour is taken off, so this reports the standard
            // offset.
            offset -= DateTime.Now.IsDaylightSavingTime() ? 3600000 : 0;

            return offset;
        }
    }
}
