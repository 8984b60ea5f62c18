/*
 * Integer id that marks a reference as album art, with an explicit conversion from long.
 */
#region


using Torrora.Media.Common;

#endregion

namespace Torrora.Media.Music
{
    public class IntegerAlbumArtId : IntegerMediaId, IMediaItemRef
    {
        public IntegerAlbumArtId (long id) : base(id)
        {}

        public static explicit operator IntegerAlbumArtId(long id)
        {
            return new IntegerAlbumArtId(id);
        }
    }
}
