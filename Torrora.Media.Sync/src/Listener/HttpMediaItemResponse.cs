/*
 * Builds the HTTP reply for one media item request. Handlers raised by the listener call the Item
 * or ItemLocation setters or one of the SetUnknown methods, and each of these marks the object
 * dirty and picks a status code. SendResponse later turns that state into the status, headers and
 * body of an HttpListenerResponse. With a location, the body is streamed from that location's
 * stream builder; without one, a small HTML summary of the item is built in memory.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.Listener
{
    public sealed class HttpMediaItemResponse : HttpResponse
    {
        private IMediaItem _item;
        private ILocation _itemLocation;

        /// <summary>
        /// Parsed once from the request's supported-protocol-versions header and written onto the
        /// response by SetHeader just before the body.
        /// </summary>
        private readonly ProtocolVersion _version;

        public HttpMediaItemResponse(HttpListenerRequest request)
            : base(request)
        {
            _version = new ProtocolVersion(request.Headers["x-mediasync-supportedprotocolversions"]);
        }

        
        public IMediaItem Item
        {
            get
            {
                return _item;
            }
            // Setting an item also derives its location. When the item's location resolves to a
            // file path, ItemLocation is assigned, which forces OK. Otherwise the status becomes
            // Found, unless it was already OK with a location from an earlier assignment. For
            // example, a fresh response whose item has no file path ends with StatusCode Found and
            // a null ItemLocation, so SendResponse writes the HTML summary.
            set
            {
                Validate.ParamNotNull(value, "Item");
                _item = value;
                IsDirty = true;

                IFilePath filePath = _item.Location.AsFilePath();

                if (filePath != null)
                {
                    ItemLocation = new FileLocation(filePath);
                }

                if (StatusCode != HttpStatusCode.OK || ItemLocation == null)
                {
                    StatusCode = HttpStatusCode.Found;
                }
            }
        }

        public ILocation ItemLocation
        {
            get
            {
                return _itemLocation;
            }
            // Any non-null location makes the response a 200, replacing whatever status was set
            // before, including Gone.
            set
            {
                Validate.ParamNotNull(value, "ItemLocation");
                _itemLocation = value;
                IsDirty = true;
                StatusCode = HttpStatusCode.OK;
            }
        }

        public Uri DesiredDevicePath { get; set; }

        /// <summary>
        /// Writes the status first, then the optional remote path header, then a body only for OK,
        /// PartialContent and Found. NoContent gets an explicit zero length. Any other status, such
        /// as Gone or BadRequest from the SetUnknown methods, goes out with no body.
        /// </summary>
        public void SendResponse(HttpListenerResponse response, StreamCopier copier)
        {
            response.StatusCode = (int)StatusCode;

            Uri desiredDevicePath = DesiredDevicePath;
            if (desiredDevicePath != null)
            {
                response.Headers["x-mediasync-remotemediapath"] = "/" + desiredDevicePath;
            }

            switch (StatusCode)
            {
                case HttpStatusCode.NoContent:
                    {
                        response.ContentLength64 = 0;
                        break;
                    }
                case HttpStatusCode.OK:
                case HttpStatusCode.PartialContent:
                case HttpStatusCode.Found:
                    {
                        WriteOutputStream(response, copier);
                        break;
                    }
            }
        }

        /// <summary>
        /// Chooses the body source: the location's stream builder when one is set, or else a
        /// one-segment builder over a UTF-8 HTML page.
        /// </summary>
        private void WriteOutputStream(HttpListenerResponse response, StreamCopier copier)
        {
            IStreamBuilder builder;
            if (ItemLocation != null)
            {
                builder = ItemLocation.StreamBuilder;
            }
            else
            {
                StringBuilder text = new StringBuilder();
                text.AppendLine("<HTML><BODY>");
                if (Item != null)
                {
                    WriteItemSummary(text);
                }
                text.AppendLine("</BODY></HTML>");

                byte[] data = Encoding.UTF8.GetBytes(text.ToString());
                builder = new StreamBuilder();
                builder.AddSegment(new BufferSegment(data));
            }

            _version.SetHeader(response);
            try
            {
                WriteResponseStream(builder, response, copier);
            }
            catch (FileNotFoundException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_NOT_FOUND, new string[] { "Missing file requested." });
                SetUnknownItem();
            }
        }

        /// <summary>
        /// Appends the name as a level-3 heading, the id in lowercase hex (255 becomes ff), the
        /// original path when there is a location, the runtime type name, and extra fields for
        /// tracks or playlists. The cast throws InvalidCastException for an Id that is not an
        /// IntegerMediaId.
        /// </summary>
        private void WriteItemSummary(StringBuilder text)
        {
            IMediaItem item = Item;
            Validate.AssertNotNull(item);

            WriteHeader(text, 3, item.Name);
            long id = ((IntegerMediaId)item.Id).AsInt64;
            WriteCode(text, id.ToString("x"));
            if (item.Location != null)
            {
                WriteItalic(text, item.Location.OriginalPath);
            }

            WriteField(text, "Type", item.GetType().Name);

            IMusicTrack track = item as IMusicTrack;
            if (track != null)
            {
                WriteField(text, "Artist", track.Artist.Name);
                WriteField(text, "Album", track.Album.Name);
            }

            IMusicPlaylist playlist = item as IMusicPlaylist;
            if (playlist != null)
            {
                WriteField(text, "Count", playlist.Count.ToString("g"));
                WriteField(text, "IsEditable", playlist.IsEditable.ToString());
                WriteField(text, "IsSupported", playlist.IsSupported.ToString());
            }
        }

        /// <summary>
        /// SetUnknownLibrary and SetUnknownItem both set Gone, and SetUnknownMediaType sets
        /// BadRequest. Each one marks the response dirty so the listener treats it as handled.
        /// </summary>
        public void SetUnknownLibrary()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.Gone;
        }

        public void SetUnknownItem()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.Gone;
        }

        public void SetUnknownMediaType()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.BadRequest;
        }
    }
}
