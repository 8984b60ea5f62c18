/*
 * Defines update checking intervals; the only member, Daily, has the value 24.
 */
namespace CalneVio.AutoUpdate.Model
{
    public enum UpdateCheckingInterval
    {
        Daily = 24
    }
}
