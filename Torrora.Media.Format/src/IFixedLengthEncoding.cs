/*
 * Marks encodings whose encoded values always take the same length.
 */
namespace Torrora.Media.Format
{
    public interface IFixedLengthEncoding<T> : IEncoding<T>
    {
        int FixedLength { get; }
    }
}
