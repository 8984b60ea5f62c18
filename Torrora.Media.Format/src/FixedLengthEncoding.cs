/*
 * Encoding whose minimum and maximum lengths are both fixedLength, so IsFixedLength holds and
 * EncodedLength returns that length for every value.
 */
namespace Torrora.Media.Format
{
    public abstract class FixedLengthEncoding<T> : EncodingBase<T>, IFixedLengthEncoding<T>
    {
        protected FixedLengthEncoding(int fixedLength)
            : base(fixedLength, fixedLength)
        {
        }

        public int FixedLength
        {
            get { return MaximumLength; }
        }

        public sealed override int EncodedLength(T value)
        {
            return FixedLength;
        }
    }
}
