/*
 * Exception type for transform failures, carrying a message and optionally the exception that
 * caused it.
 */
using System;

namespace Torrora.Media.Transport
{
    public class FileTransformException : Exception
    {
        public FileTransformException(String message)
            : base(message)
        {
        }

        public FileTransformException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
