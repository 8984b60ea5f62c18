namespace Torrora.Media.Videos
{
    /// <summary>
    /// A folder list of videos (Torrora.Media.Source VideoList).
    /// </summary>
    public interface IVideoList : IFsdsList
    {
    }
}
