/*
 * Gives access to the thumbnail cache only through sessions.
 */
namespace Torrora.Media
{
    public interface IThumbnailDatabase
    {
        IThumbnailDatabaseSession GetSession();
    }
}
