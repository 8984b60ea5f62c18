/*
 * Carries one item request to the listener's OnItemRequest handlers: the response object they fill
 * in, plus the media type, library and item names taken from the request URI path.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public sealed class MediaItemRequestEventArgs : EventArgs
    {
        public MediaItemRequestEventArgs(Uri requestedUri, HttpMediaItemResponse response) : base()
        {
            Validate.ParamNotNull(requestedUri, "requestedUri");
            Validate.ParamNotNull(response, "response");

            Response = response;
            SetPropertiesFromUri(requestedUri);
        }

        public string Item { get; private set; }
        public string Library { get; private set; }
        public string MediaType { get; private set; }
        public HttpMediaItemResponse Response { get; private set; }

        /// <summary>
        /// Uri.Segments keeps a trailing slash on each segment except the last, and that slash is
        /// trimmed here. Segment 1 is the root slash and segment 2 the first path part. Segments 3,
        /// 4 and 5 become MediaType, Library and Item, and the loop stops at a sixth. For
        /// /mediasync/t/l/i the segments are /, mediasync/, t/, l/ and i, giving MediaType t,
        /// Library l and Item i. A shorter path leaves the later properties null.
        /// </summary>
        private void SetPropertiesFromUri(Uri requestedUri)
        {
            int nthSegment = 0;
            foreach (string segment in requestedUri.Segments)
            {
                string trimmedSegment = segment.TrimEnd('/');
                bool breakBigLoop = false;

                nthSegment++;
                switch (nthSegment)
                {
                    case 3:
                        {
                            MediaType = trimmedSegment;
                            break;
                        }
                    case 4:
                        {
                            Library = trimmedSegment;
                            break;
                        }
                    case 5:
                        {
                            Item = trimmedSegment;
                            break;
                        }
                    case 1:
                    case 2:
                        {
                            break;
                        }
                    default:
                        {
                            breakBigLoop = true;
                            break;
                        }
                }
                if (breakBigLoop)
                {
                    break;
                }
            }
        }
    }
}
