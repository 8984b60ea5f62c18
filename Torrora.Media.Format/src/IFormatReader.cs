/*
 * Reads a format field by field, decoding values through an IEncoding.
 */
namespace Torrora.Media.Format
{
    public interface IFormatReader
    {
        bool NextField();
        int FieldKind { get; }
        
        T ReadValue<T>(IEncoding<T> encoding);
    }
}
