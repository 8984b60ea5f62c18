/*
 * Selects which task status output is produced: an image URL, text, or a visibility.
 */
namespace CalneVio.Common.Converters
{
    public enum TaskStatusConverterReturnType
    {
        ImageUrl = 0,
        StatusText,
        Visibility,
    }
}
