/*
 * Packages one library-update request from the listener as event data. The constructor copies the
 * art header, the incremental flag, the pin, media type, library id and request version out of the
 * parser. It exposes the request body as UpdateStream, decompressed as it is read when the parser
 * reports gzip content encoding. Every property is set only here and cannot be changed from
 * outside afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public sealed class LibraryUpdateRequestEventArgs : EventArgs
    {
        public LibraryUpdateRequestEventArgs(Stream updateStream, MediaHttpRequestParser parser, LibraryUpdatesResponse response, string md5Hash)
        {
            // Only response is checked. The parser is dereferenced below, so a null parser throws
            // NullReferenceException, while updateStream and md5Hash may be null.
            Validate.ParamNotNull(response, "response");

            Response = response;
            Md5Hash = md5Hash;

            ArtSizeOnDevice = parser.GetHeader("x-mediasync-artid");
            // True whenever the header is present, whatever its value, even an empty string; only
            // an absent header gives false.
            IncrementalWithIndex = (null == parser.GetHeader("x-mediasync-incrementalwithindex")) ? false : true;

            DevicePin = parser.Pin;
            MediaType = parser.MediaType;
            LibraryId = parser.LibraryId;
            RequestVersion = parser.GetRequestVersion();

            // With no body stream, UpdateStream stays null.
            if (updateStream != null)
            {

                if (parser.IsContentEncodingGZip())
                {
                    // A GZipStream built this way also disposes the wrapped stream when it is
                    // disposed.
                    UpdateStream = new GZipStream(updateStream, CompressionMode.Decompress);
                }
                else
                {
                    UpdateStream = updateStream;
                }
            }
        }

        public VersionInfo RequestVersion
        {
            get;
            private set;
        }

        public string ArtSizeOnDevice
        {
            get;
            private set;
        }

        public string LibraryId
        {
            get;
            private set;
        }

        public string MediaType
        {
            get;
            private set;
        }

        public Stream UpdateStream
        {
            get;
            private set;
        }

        public string DevicePin
        {
            get;
            private set;
        }

        public string Md5Hash
        {
            get;
            private set;
        }

        public LibraryUpdatesResponse Response
        {
            get;
            private set;
        }

        public bool IncrementalWithIndex
        {
            get;
            private set;
        }
    }
}
