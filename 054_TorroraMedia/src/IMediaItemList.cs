namespace Torrora.Media
{
    /// <summary>
    /// List that is itself a media item. Virtual lists hold no items of their own.
    /// </summary>
    public interface IMediaItemList : IMediaItemProvider, IMediaItem
    {
        bool IsAllMediaList { get; set; }
        bool IsVirtual { get; }
    }
}
