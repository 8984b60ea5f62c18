namespace Torrora.Media.Sync.SyncProviders
{
    /// <summary>The selector of the music service (collections, tracks, all music or none).</summary>
    public interface IMusicSelector : IMediaSelector
    {
    }
}
