/*
 * An updates response that adds library sync headers: incremental update support, index-based
 * incremental updates and art reload. It then hands off to the base for the Content-MD5 header and
 * the body.
 */
using System.Net;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public class LibraryUpdatesResponse : HttpUpdatesResponse
    {
        public LibraryUpdatesResponse(HttpListenerRequest request)
            : base(request)
        {

        }

        public bool ArtRefresh { get; set; }

        public int IncrementalUpdateOption { get; set; }

        public bool IncrementalWithIndex { get; set; }

        protected override void WriteOutputStream(HttpListenerResponse response, StreamCopier copier)
        {
            // The option is sent only when positive; for example, 2 sends the value "2", and 0 or
            // a negative value sends no header.
            if (IncrementalUpdateOption > 0)
            {
                response.AddHeader("x-mediasync-hasincremental", IncrementalUpdateOption.ToString());
            }

            if (IncrementalWithIndex)
            {
                response.AddHeader("x-mediasync-incrementalwithindex", "1");
            }

            // Always present, as "1" or "0", unlike the two optional headers above.
            response.AddHeader("x-mediasync-artreload", (ArtRefresh) ? "1" : "0");

            // Headers are added before the base call because the base goes on to write the body.
            base.WriteOutputStream(response, copier);
        }
    }
}
