/*
 * Categories for shared folders; Music is 0, so Both follows DeviceBackup as 5.
 */
namespace CalneVio.Services.Interfaces
{
    public enum RemoteFileAccessCategory
    {
        Music = 0,
        Pictures,
        Videos,
        Documents,
        DeviceBackup,
        // Name a caller uses.
        Both
    }
}
