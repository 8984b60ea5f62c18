/*
 * Event arguments for album art requests. Each carries the response being built, the requesting
 * device's pin and the library id; the completion variant adds the album id.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public class AlbumArtRequestEventArgs : EventArgs
    {
        public AlbumArtRequestEventArgs(string devicePin, string libraryId, AlbumArtUpdateResponse response)
        {
            // Only the response is required, and a null one is rejected; the pin and library id
            // may be null.
            Validate.ParamNotNull(response, "response");

            Response = response;
            DevicePin = devicePin;
            LibraryId = libraryId;
        }

        public AlbumArtUpdateResponse Response { get; private set; }
        public string DevicePin { get; private set; }
        /// <summary>
        /// Unlike the other two properties, this has a public setter, so handlers can change it
        /// after construction.
        /// </summary>
        public string LibraryId { get; set; }
    }

    public class AlbumArtCompleteEventArgs : AlbumArtRequestEventArgs
    {
        public string AlbumId { get; set; }
        public AlbumArtCompleteEventArgs(string devicePin, string libraryId, AlbumArtUpdateResponse response, string albumId)
            : base(devicePin, libraryId, response)
        {
            AlbumId = albumId;
        }
    }
}
