/*
 * Reads the Windows Media Player version through its COM object and maps a major version to a data
 * source status.
 */
using System;
using Microsoft.Win32;
using Torrora.Application.Logging;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using WMPLib;

namespace Torrora.Media.Source.WindowsMedia
{
    public static class WindowsMediaPlayerVersionHelper
    {
        //"Windows Media Player 10: This version has been the default version in Windows XP since SP3 (aka 10.0.0.3802)."
        //"Windows Vista: 11.0.5721.5145 (aka 11.0.5721.5145)"
        public static DataSourceStatus GetWmpStatus(int version)
        {
            if (version == 0)
            {
                return DataSourceStatus.NotInstalled;
            }

            // Example: 11 from 11.0.5721.5145 is supported, as is 10; 1 to 9, and any negative
            // value, fall through to VersionNotSupported.
            if (version >= 10)
            {
                return DataSourceStatus.VersionSupported;
            }

            return DataSourceStatus.VersionNotSupported;
        }

        public static VersionInfo GetWmpVersion()
        {
            try
            {
                using (var player = DisposableCom.From<WMPLib.WindowsMediaPlayer>(new WMPLib.WindowsMediaPlayerClass()))
                {
                    return new VersionInfo(player.Com.versionInfo);
                }
            }
            catch (Exception ex)
            {
                // A failure to create or read the player is logged and turned into a zero version
                // rather than thrown to the caller.
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                return new VersionInfo("0.0.0.0");
            }
        }
    }
}
