namespace Torrora.Media.Videos
{
    /// <summary>
    /// A folder list of videos (060 VideoList).
    /// </summary>
    public interface IVideoList : IFsdsList
    {
    }
}
