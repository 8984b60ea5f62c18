namespace Torrora.Media.Format.MPEG4.Boxes
{
    /// <summary>
    /// An MPEG-4 box: its declared size in bytes (header included) and its four-character type packed
    /// big-endian into an int, as the box readers read them from the header.
    /// </summary>
    public abstract class Box
    {
        protected Box(int size, int type)
        {
            Size = size;
            Type = type;
        }

        public int Size { get; private set; }

        public int Type { get; private set; }
    }
}
