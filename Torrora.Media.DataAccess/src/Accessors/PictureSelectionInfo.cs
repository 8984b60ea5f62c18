/*
 * Record of a picture's id, byte size, dimensions and hit count, used as an IRecentInfo.
 * ConsistencyToken is the byte size under another name. Data packages the width and height as a
 * System.Drawing.Size.
 */
using System.Drawing;

namespace Torrora.Media.DataAccess.Accessors
{
public class PictureSelectionInfo : IRecentInfo
{
    private long _id;

    private long _sizeInBytes;

    private int _width;

    private int _height;

    /// <summary>
    /// Neither constructor sets the hit count, so it starts at 0.
    /// </summary>
    private int _hitCount;

    #region Constructor(s)

    public PictureSelectionInfo()
    {
    }

    public PictureSelectionInfo(long id, long sizeInBytes, int width, int height)
    {
        _id = id;
        _sizeInBytes = sizeInBytes;
        _width = width;
        _height = height;
    }

    #endregion Constructor(s)

    #region Properties

    public long Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public long SizeInBytes
    {
        get { return _sizeInBytes; }
        set { _sizeInBytes = value; }
    }

    public int Width
    {
        get { return _width; }
        set { _width = value; }
    }

    public int Height
    {
        get { return _height; }
        set { _height = value; }
    }

    public int HitCount
    {
        get { return _hitCount; }
        set { _hitCount = value; }
    }

    #region IRecentInfo Members

    /// <summary>
    /// Reads and writes the same field as SizeInBytes, so setting either one changes both.
    /// </summary>
    public long ConsistencyToken
    {
        get { return _sizeInBytes; }
        set { _sizeInBytes = value; }
    }

    public object Data
    {
        // Builds a new Size on every get and returns it boxed as object.
        get { return new Size(_width, _height); }
    }

    #endregion IRecentInfo Members

    #endregion Properties
}
}
