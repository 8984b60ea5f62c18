/*
 * Base exception for encoding failures that records which encoding raised it; a null encoding is
 * rejected in the constructor, and no message is set.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format
{
    public class EncodingException<T> : Exception
    {
        private readonly IEncoding<T> _encoding;

        public EncodingException(IEncoding<T> encoding)
        {
            Validate.ParamNotNull(encoding, "encoding");

            _encoding = encoding;
        }

        public IEncoding<T> Encoding
        {
            get { return _encoding; }
        }
    }
}
