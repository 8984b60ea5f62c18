namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    /// <summary>
    /// Base of the box readers; each reader checks its own box type and reads the box's fields.
    /// </summary>
    public abstract class BoxReader
    {
    }
}
