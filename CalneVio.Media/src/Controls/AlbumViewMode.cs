/*
 * Two album view modes, converted through a custom type converter.
 */
using System.ComponentModel;

namespace CalneVio.Media.Controls
{
    [TypeConverter(typeof(AlbumViewModeTypeConverter))]
    public enum AlbumViewMode
    {
        Albums,
        Songs
    }
}
