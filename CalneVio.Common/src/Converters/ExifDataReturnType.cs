/*
 * Selects what to read from Exif data; Thumbnail shares BitmapSource's value 0.
 */
namespace CalneVio.Common.Converters
{
    public enum ExifDataReturnType
    { 
        BitmapSource = 0,
        DateTaken,
        Thumbnail = BitmapSource,
    }
}
