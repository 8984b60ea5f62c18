/*
 * Identifies property sheets; three members are aliases that share the values of earlier ones.
 */
namespace CalneVio.Common.ViewModel
{
    public enum PropertySheetId
    {
        General = 0,
        MediaOptions,
        WifiMediaOptions,
        /// <summary>
        /// Unspecified takes the next value after WifiMediaOptions, so it is 3.
        /// </summary>
        Unspecified,
        /// <summary>
        /// DeviceOptions, MediaSyncId and WifiMusicSyncId equal General (0), MediaOptions (1) and
        /// WifiMediaOptions (2).
        /// </summary>
        DeviceOptions = General,
        MediaSyncId = MediaOptions,
        WifiMusicSyncId = WifiMediaOptions
    }
}
