using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// The most tracks a device's music library may hold for Wi-Fi music sync: the Java apps version 7 and later
    /// take RemoteMusicMaxTrackCount7, version 6 RemoteMusicMaxTrackCount6, older or unknown versions (and no
    /// device) RemoteMusicMaxTrackCount.
    /// </summary>
    public static class MobileMediaSyncTrackCountHelper
    {
        public static int GetMaximumAllowedTrackCount(IGallaViaInfo device)
        {
            return GetMaximumAllowedTrackCount(device != null ? device.JavaAppsVersion : null);
        }

        public static int GetMaximumAllowedTrackCount(string javaAppsVersion)
        {
            return GetMaximumAllowedTrackCount(string.IsNullOrEmpty(javaAppsVersion) ? null : new VersionInfo(javaAppsVersion));
        }

        public static int GetMaximumAllowedTrackCount(VersionInfo javaAppsVersion)
        {
            if (javaAppsVersion == null)
            {
                return Constants.Constants.RemoteMusicMaxTrackCount;
            }
            if (javaAppsVersion.MajorVersion >= 7)
            {
                return Constants.Constants.RemoteMusicMaxTrackCount7;
            }
            return javaAppsVersion.MajorVersion == 6
                ? Constants.Constants.RemoteMusicMaxTrackCount6
                : Constants.Constants.RemoteMusicMaxTrackCount;
        }
    }
}
