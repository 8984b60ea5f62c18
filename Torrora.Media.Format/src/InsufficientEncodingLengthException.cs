/*
 * Thrown by EncodingBase.ValidateSufficientForMinimumLength; Length holds the available byte count
 * that fell below the encoding's MinimumLength.
 */
using Torrora.Common.Utilities;

namespace Torrora.Media.Format
{
    public sealed class InsufficientEncodingLengthException<T> : EncodingException<T>
    {
        private readonly int _length;

        public InsufficientEncodingLengthException(IEncoding<T> encoding, int length)
            : base(encoding)
        {
            _length = length;
        }

        public int Length
        {
            get { return _length; }
        }
    }
}
