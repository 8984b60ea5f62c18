namespace Torrora.Media
{
    /// <summary>
    /// List that is itself a media item. Virtual lists hold no items of their own.
    /// </summary>
    public interface IMediaItemList : IMediaItemProvider, IMediaItem
    {
        bool IsAllMediaList { get; set; }
        bool IsVirtual { get; }
        // Whether the list is the top-level provider of all items (the media sync selectors skip it).
        bool IsAllItemsProvider { get; }
    }
}
