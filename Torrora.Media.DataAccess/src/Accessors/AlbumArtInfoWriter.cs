/*
 * Collects album-art records into a store created in the constructor, then commits them. Only Save
 * takes AlbumArtInfoLock; appends work on the in-memory store without it.
 */
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.DataAccess.Accessors
{
public class AlbumArtInfoWriter
{
    private readonly IDataAccessApi<AlbumArtInfo> _storage;

    public AlbumArtInfoWriter(IDataAccessApi<AlbumArtInfo> storage)
    {
        _storage = storage;
        _storage.Create();
    }

    public void Append(IntegerTrackId id, bool artInjected, long sizeWithHeader, long artSize)
    {
        // The id goes through IntegerMediaId to long and is formatted as uppercase hex. For
        // example, 255 becomes "FF", which AlbumArtInfo.IntegerTrackId parses back to 255.
        _storage.AddDataObject(new AlbumArtInfo(((long)(IntegerMediaId) id).ToString("X"), artInjected, sizeWithHeader, artSize));
    }

    public void Append(AlbumArtInfo info)
    {
        _storage.AddDataObject(info);
    }

    public void Save()
    {
        using (new AlbumArtInfoLock())
        {
            _storage.Commit();
        }
    }
}
}
