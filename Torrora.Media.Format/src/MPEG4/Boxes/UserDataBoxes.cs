using System.Drawing;

namespace Torrora.Media.Format.MPEG4.Boxes
{
    /// <summary>
    /// The user data chain the cover art is read from: udta, then meta, ilst, covr and the data box
    /// holding the picture. A child the file lacks stays null.
    /// </summary>
    public class UserDataBox : Box
    {
        public UserDataBox(int size, int type)
            : base(size, type)
        {
        }

        public MetaDataBox MetaDataBox { get; set; }
    }

    public class MetaDataBox : Box
    {
        public MetaDataBox(int size, int type)
            : base(size, type)
        {
        }

        public ItemListBox IlstBox { get; set; }
    }

    public class ItemListBox : Box
    {
        public ItemListBox(int size, int type)
            : base(size, type)
        {
        }

        public CoverBox CovrBox { get; set; }
    }

    public class CoverBox : Box
    {
        public CoverBox(int size, int type)
            : base(size, type)
        {
        }

        public DataBox DataBox { get; set; }
    }

    public class DataBox : Box
    {
        public DataBox(int size, int type)
            : base(size, type)
        {
        }

        /// <summary>The embedded picture; null when its bytes are no image.</summary>
        public Image ArtFile { get; set; }
    }
}
