/*
 * Empty exception type the art cache worker catches from adapter initialization.
 */
using System;

namespace Torrora.Media.Source.iTunes
{
    public class ITunesAdapterInitializationException : Exception
    {
        public ITunesAdapterInitializationException() { }
    }

}
