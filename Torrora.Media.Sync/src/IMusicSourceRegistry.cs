namespace Torrora.Media.Sync
{
    /// <summary>
    /// An object for exposing the music source registry to clients.
    /// </summary>
    public interface IMusicSourceRegistry
    {
        /// <summary>
        /// Gets or sets the <see cref="MediaSource"/> that represents the default music source.
        /// </summary>
        MediaSource DefaultMusicSource { get; set; }
    }
}
