/*
 * A response that carries a StreamBuilder body for the library update listener. Setting Content
 * marks the response dirty and OK. Each Set method records an outcome as a status code.
 * SendResponse copies the status to the listener response and writes a body only for statuses that
 * carry one; subclasses override WriteOutputStream to add headers before the body.
 */
using System;
using System.Net;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public class HttpUpdatesResponse : HttpResponse
    {
        private StreamBuilder _content;

        public HttpUpdatesResponse(HttpListenerRequest request)
            : base(request)
        {

        }

        public StreamBuilder Content
        {
            get { return _content; }
            // Assigning content also makes the response dirty and OK, so a later Set call is
            // needed to report any other status.
            set
            {
                Validate.ParamNotNull(value, "Content");
                _content = value;
                IsDirty = true;
                StatusCode = HttpStatusCode.OK;
            }
        }

        public bool IsCompressed { get; set; }

        public string ContentMd5 { get; set; }
        
        public void SendResponse(HttpListenerResponse response, StreamCopier copier)
        {
            response.StatusCode = (int)StatusCode;
            // Only OK, NotModified and Found get headers and a body. NoContent gets an explicit
            // zero length, and any other status, such as Gone or BadRequest, is sent with no body
            // written here.
            switch (StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.NotModified:
                case HttpStatusCode.Found:
                    {
                        WriteOutputStream(response, copier);
                        break;
                    }
                case HttpStatusCode.NoContent:
                    {
                        response.ContentLength64 = 0;
                        break;
                    }
            }
        }

        protected virtual void WriteOutputStream(HttpListenerResponse response, StreamCopier copier)
        {
            if (!String.IsNullOrEmpty(ContentMd5))
            {
                response.Headers.Add("Content-MD5", ContentMd5);
            }
            IStreamBuilder data = Content;
            // Without content, a minimal empty HTML page is sent so that a body-bearing status
            // still has a body.
            if (data == null)
            {
                // no content
                StringBuilder emptyMessage = new StringBuilder();
                emptyMessage.AppendLine("<HTML><BODY>");
                emptyMessage.AppendLine("</BODY></HTML>");

                byte[] contents = Encoding.UTF8.GetBytes(emptyMessage.ToString());
                data = new StreamBuilder();
                data.AddSegment(new BufferSegment(contents));
            }
            else
            {
                // The gzip header is added only for real content; the empty placeholder page is
                // never marked compressed.
                if (IsCompressed)
                {
                    response.AddHeader("Content-Encoding", "gzip");
                }
            }

            // Range handling, content length and the HEAD check all happen in the shared base
            // method.
            WriteResponseStream(data, response, copier);
        }

        /// <summary>
        /// The library argument is not used; only the dirty flag and the Gone status are recorded.
        /// SetUnknownUpdates and SetUnknownMediaType likewise ignore their arguments.
        /// </summary>
        public void SetUnknownLibrary(string library)
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.Gone;
        }

        public void SetValidLibrary()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.OK;
        }

        public void SetUnchangedLibrary()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.NotModified;
        }

        public void SetUnknownUpdates(string item)
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.Gone;
        }

        public void SetUnknownMediaType(string mediaType)
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.BadRequest;
        }
    }
}
