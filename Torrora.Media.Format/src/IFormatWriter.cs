/*
 * Writes a field tagged by kind, encoding the value through IEncoding.
 */
namespace Torrora.Media.Format
{
    public interface IFormatWriter
    {
        void WriteField<T>(int fieldKind, T value, IEncoding<T> encoding);
    }
}
