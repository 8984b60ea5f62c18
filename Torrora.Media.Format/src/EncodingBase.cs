/*
 * Base for encodings of T with a checked byte-length range, where subclasses supply Read, Write
 * and EncodedLength and can call ValidateSufficientForMinimumLength before decoding to reject a
 * buffer shorter than the minimum.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format
{
    public abstract class EncodingBase<T> : IEncoding<T>
    {
        private readonly int _minimumLength;
        private readonly int _maximumLength;
        private readonly string _name;

        protected EncodingBase(int minLength, int maxLength)
        {
            Validate.ParamWithinRange(minLength, 0, Int32.MaxValue, "minLength");
            // maxLength must be at least minLength, so a range such as 4 to 2 is rejected here.
            Validate.ParamWithinRange(maxLength, minLength, Int32.MaxValue, "maxLength");

            _minimumLength = minLength;
            _maximumLength = maxLength;
            // Name is taken from the runtime type, so a subclass reports its own class name.
            _name = GetType().Name;
        }

        public string Name
        {
            get { return _name; }
        }

        public int MinimumLength
        {
            get { return _minimumLength; }
        }

        public int MaximumLength
        {
            get { return _maximumLength; }
        }

        public bool IsFixedLength
        {
            get { return _minimumLength == _maximumLength; }
        }

        /// <summary>
        /// Throws when availableLength is below MinimumLength, handing this encoding and the short
        /// length to the exception.
        /// </summary>
        protected void ValidateSufficientForMinimumLength(int availableLength)
        {
            if (availableLength < MinimumLength)
            {
                throw new InsufficientEncodingLengthException<T>(this, availableLength);
            }
        }

        public abstract int Read(byte[] buffer, int offset, int length, out T value);

        public abstract int Write(T value, byte[] buffer, int offset, int length);

        public abstract int EncodedLength(T value);
    }
}
