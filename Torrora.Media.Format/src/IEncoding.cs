using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Format
{
    /// <summary>
    /// Reads a strongly typed value from a byte array.
    /// </summary>
    public interface IEncoding<T>
    {
        /// <summary>
        /// The name of this encoding scheme.
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// Read a value from a byte array.
        /// </summary>
        /// <param name="buffer">The byte array to read from.</param>
        /// <param name="offset">The offset into the byte array to read from.</param>
        /// <param name="readableLength">The number of bytes readable.</param>
        /// <param name="value">The value read from the byte array, or <code>null</code> if the value could not be read.</param>
        /// <returns>The number of bytes read, 0 if the value could not be read due to the format.</returns>
        /// <remarks>
        /// <para>
        /// The method is expected to always start reading at the offset into the <code>buffer</code> indicated by the parameter <code>offset</code>.
        /// The method has to grow the value as it is read via multiple invocation of the method to to read the value.
        /// </para>
        /// </remarks>
        int Read(byte[] buffer, int offset, int readableLength, out T value);

        /// <summary>
        /// Converts a value into bytes and writes them to an array.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="buffer">The byte array to write to.</param>
        /// <param name="offset">The offset into the byte array to write to.</param>
        /// <param name="writeableLength">The number of bytes available to write to.</param>
        /// <remarks>
        /// <para>
        /// The method is expected to always start writing at the offset into the <code>buffer</code> indicated by the parameter <code>offset</code>.
        /// The method is expected to write all of the value, and therefore the writeable length must be sufficiently large.
        /// </para>
        /// </remarks>
        int Write(T value, byte[] buffer, int offset, int writeableLength);
        
        /// <summary>
        /// Calculates the length required to encode a value.
        /// </summary>
        int EncodedLength(T value);
    }
}
