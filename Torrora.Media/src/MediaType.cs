/*
 * Gives each media section a fixed number; the values are not consecutive, and Home and
 * SyncOverview sort lowest.
 */
namespace Torrora.Media
{
    public enum MediaType
    {
        Music = 60,
        Picture = 70,
        Video = 90,
        Docs = 100,
        Podcast = 101,
        Options = 102,
        Home = 55,
        SyncOverview = 56,
    }
}
