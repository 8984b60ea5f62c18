using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

using ITDETECTORLib;
using Microsoft.Win32;

using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;


namespace Torrora.Media.Source.iTunes
{
    public static class ITunesVersionHelper
    {
        /// <summary>
        /// Packed version layout: 8 bits major, 4 bits minor, 4 bits build, and the low 8 bits as
        /// the last part. Bits 8 to 15 are not read.
        /// </summary>
        private const uint majorVersionMask = 0xffu << 24;
        private const uint minorVersionMask = 0xfu << 20;
        private const uint buildVersionMask = 0xfu << 16;
        private const uint revisionNumbMask = 0xff;

        private const int majorVersionShift = 24;
        private const int minorVersionShift = 20;
        private const int buildVersionShift = 16;

        private const int minITunes6Version = 124878859;


        /// <summary>
        /// Returns a new iTunes status object based on the supplied version and file paths.
        /// </summary>
        /// <param name="iTunesVersion"></param>
        /// <param name="xmlFilePath"></param>
        /// <returns></returns>
        public static DataSourceStatus GetITunesStatus(int iTunesVersion, IFilePath xmlFilePath)
        {
            // A version of zero is what GetITunesVersion returns when no player is found.
            if (iTunesVersion == 0)
            {
                return DataSourceStatus.NotInstalled;
            }
            if (iTunesVersion < minITunes6Version)
            {
                return DataSourceStatus.VersionNotSupported;
            }
            // The exact minimum version passes without the XML file check; only later versions
            // need the file to exist.
            if( (iTunesVersion > minITunes6Version) &&
                (!xmlFilePath.Exists) )
            {
                return DataSourceStatus.ConfigurationError;
            }
            return DataSourceStatus.VersionSupported;
        }

        /// <summary>
        /// Gets the version of iTunes currently installed on the PC, or 0 if no version is installed.
        /// </summary>
        /// <returns></returns>
        public static int GetITunesVersion()
        {
            int result = 0;
            try
            {
                LogManager.FENRETOLogger.WriteToLog( LogConstants.LOG_ID_UBER_DEBUG, "Checking for iTunes Version...");

                // The COM class is created only when its CLSID is registered, because creating an
                // unregistered class throws.
                if (IsITunesDetectorRegistered()) // iTunesDetectorClass will otherwise fail and throw an exeception.
                {
                    var iTunesDetector = new iTunesDetectorClass();
                    if (iTunesDetector.IsiTunesAvailable)
                    {
                        result = iTunesDetector.iTunesVersion;
                    }
                }
            }
            catch (COMException ce)
            {
                // COM and missing-file errors mean no usable player, so the method returns 0. Any
                // other error is logged and rethrown.
                LogManager.FENRETOLogger.WriteExceptionToLog(  ce, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED );
            }
            catch (FileNotFoundException fe)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(  fe, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED);
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Checks that the ITDETECTOR type (/CLSID) is actually registered on this machine.
        /// Just because the type exists in the ITDETECTORLib assembly we have referenced, does not mean it is registered.
        /// </summary>
        /// <returns></returns>
        private static bool IsITunesDetectorRegistered()
        {
            Type requiredType = typeof(iTunesDetectorClass);
            // Registry CLSID keys use the braced GUID form, which is what the "B" format gives.
            var subKey = string.Format( @"CLSID\{0}", requiredType.GUID.ToString("B") );

            var key = Registry.ClassesRoot.OpenSubKey(subKey);
            if (null != key)
                key.Dispose();

            return (key != null);
        }

        public static VersionInfo GetVersionInfo(uint version)
        {
            long major = (version & majorVersionMask) >> majorVersionShift;
            long minor = (version & minorVersionMask) >> minorVersionShift;
            long build = (version & buildVersionMask) >> buildVersionShift;
            long unknown = (version & revisionNumbMask);

            var versionStr = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", major, minor, build, unknown);
            return new VersionInfo(versionStr);
        }
    }
}
