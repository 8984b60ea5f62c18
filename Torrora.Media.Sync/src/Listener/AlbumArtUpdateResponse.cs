/*
 * An album art response that adds an album id header when an album id is set, then defers to the
 * library-updates response chain for its other headers and the body.
 */
using System.Net;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Data;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.Listener
{
    public class AlbumArtUpdateResponse : LibraryUpdatesResponse
    {
        public AlbumArtUpdateResponse(HttpListenerRequest request)
            : base(request)
        {

        }

        public IntegerAlbumId AlbumId { get; set; }

        /// <summary>
        /// The header must be added before base.WriteOutputStream, because the base chain goes on
        /// to write the body.
        /// </summary>
        protected override void WriteOutputStream(HttpListenerResponse response, StreamCopier copier)
        {
            // With no album id, the response goes out without the album art id header.
            if ( AlbumId != null )
            {
                response.Headers.Add("x-mediasync-albumart-id", MobileAlbumArt.AlbumIdConversion.ToFileNameString(AlbumId));
            }

            base.WriteOutputStream(response, copier);
        }
    }
}
