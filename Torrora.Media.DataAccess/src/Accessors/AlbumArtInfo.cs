/*
 * Holds one album-art record: a track id stored as a hex string, whether art is embedded, the size
 * with header and the art size. The parameterless constructor and setters let the store populate
 * it. IntegerTrackId parses the hex string back into a numeric track id.
 */
using System.Globalization;
using Torrora.Media.Music;

namespace Torrora.Media.DataAccess.Accessors
{
public class AlbumArtInfo
{
    private string _trackId;
    private bool _artEmbedded;
    private long _artSize;
    private long _sizeWithHeader;

    public AlbumArtInfo() { }

    public AlbumArtInfo(string trackId, bool artInjected, long sizeWithHeader, long artSize)
    {
        _trackId = trackId;
        _artEmbedded = artInjected;
        _sizeWithHeader = sizeWithHeader;
        _artSize = artSize;
    }

    /// <summary>
    /// Leaves the track id null. Reading IntegerTrackId on such an instance makes long.Parse throw
    /// ArgumentNullException.
    /// </summary>
    public AlbumArtInfo(bool artInjected, long sizeWithHeader, long artSize)
    {
        _artEmbedded = artInjected;
        _sizeWithHeader = sizeWithHeader;
        _artSize = artSize;
    }

    public string TrackId
    {
        get { return _trackId; }
        set { _trackId = value; }
    }

    public long SizeWithHeader
    {
        get { return _sizeWithHeader; }
        set { _sizeWithHeader = value; }
    }

    public bool ArtEmbedded
    {
        get { return _artEmbedded; }
        set { _artEmbedded = value; }
    }

    public long ArtSize
    {
        get { return _artSize; }
        set { _artSize = value; }
    }

    public IntegerTrackId IntegerTrackId
    {
        get
        {
            // Parses the hex text written by AlbumArtInfoWriter. "FF" gives 255 and "1A2B" gives
            // 6699. Sixteen F digits give -1. Non-hex text throws FormatException.
            return new IntegerTrackId(long.Parse(_trackId, NumberStyles.HexNumber,
                                                 CultureInfo.InvariantCulture));
        }
    }
}
}
