/*
 * Internal exception pairing a message with its cause; Exif creates it only to log a decoding
 * failure.
 */
using System;

namespace Torrora.Media.Format.Exif
{
    internal class FenretoExifDataException : Exception
    {
        internal FenretoExifDataException(string message, Exception innerEx)
            : base(message, innerEx)
        {
        }
    }
}
