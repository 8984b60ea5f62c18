/*
 * Appends video info records to a store created in the constructor, then writes them out with
 * Save. No lock is taken, unlike AlbumArtInfoWriter.Save.
 */
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
public class VideoInfoWriter
{
    private readonly IDataAccessApi<VideoInfo> _storage;

    public VideoInfoWriter(IDataAccessApi<VideoInfo> storage)
    {
        _storage = storage;
        _storage.Create();
    }

    /// <summary>
    /// Returns AddDataObject's result unchanged.
    /// </summary>
    public bool Append(VideoInfo videoInfo)
    {
        return _storage.AddDataObject(videoInfo);
    }

    public void Save()
    {
        _storage.Commit();
    }
}
}
