/*
 * The base for listener HTTP responses: it holds the status code, a dirty flag and the byte range
 * parsed from the request. It also provides HTML-escaping helpers for building text bodies.
 * WriteResponseStream turns the range into a start position and length over a stream builder. It
 * then sets the content length and copies that slice to the response, or writes only headers for
 * HEAD requests.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener
{
    public abstract class HttpResponse
    {
        protected HttpResponse()
            : this(null)
        {

        }

        protected HttpResponse(HttpListenerRequest request)
        {
            // Forbidden is the default until a subclass or a setter chooses another status.
            StatusCode = HttpStatusCode.Forbidden;
            // A missing or unparsable Range header, or no request at all, falls back to a
            // full-stream request, so Range is never null.
            RangeRequest range = request != null ? RangeRequest.FromHttpHeader(request.Headers["Range"]) : null;
            if (range != null)
            {
                Range = range;
            }
            else
            {
                Range = RangeRequest.GetFullStreamRequest();
            }
        }

        public bool IsDirty { get; protected set; }
        public RangeRequest Range { get; protected set; }
        public bool IsHeadRequest { get; set; }

        public HttpStatusCode StatusCode { get; protected set; }

        protected static void WriteHeader(StringBuilder text, int level, string value)
        {
            // Only heading levels 1 to 6 are accepted.
            Validate.ParamWithinRange(level, 1, 6, "level");
            text.Append("<H");
            text.Append(level);
            text.Append(">");
            WriteHtmlEscaped(text, value);
            text.Append("</H");
            text.Append(level);
            text.Append(">");
        }

        protected static void WriteItalic(StringBuilder text, string value)
        {
            text.Append("<p><i>");
            WriteHtmlEscaped(text, value);
            text.Append("</i></p>");
        }

        protected static void WriteCode(StringBuilder text, string value)
        {
            text.Append("<p><code>");
            WriteHtmlEscaped(text, value);
            text.Append("</code></p>");
        }

        protected static void WriteField(StringBuilder text, string fieldName, string value)
        {
            text.Append("<p><b>");
            WriteHtmlEscaped(text, fieldName);
            text.Append(":</b> ");
            WriteHtmlEscaped(text, value);
            text.AppendLine("</p>");
        }

        /// <summary>
        /// Every text helper passes both field names and values through this, so callers can supply
        /// raw text.
        /// </summary>
        protected static void WriteHtmlEscaped(StringBuilder text, string unescapedValue)
        {
            text.Append(WebUtility.HtmlEncode(unescapedValue));
        }

        protected void WriteResponseStream(IStreamBuilder stream, HttpListenerResponse response, StreamCopier copier)
        {
            long dataLength = stream.TotalLength;
            long dataPosition = 0;

            // Only a closed range sets 206 here. Open and tail ranges keep whatever status code
            // the caller already set on the response.
            if (Range.IsRangeRequested)
            {
                dataPosition = Range.RangeStartPosition;
                // The range end is inclusive: bytes 100-199 of a 1000-byte stream give length 100,
                // and an end past the data is clipped to the end of the data.
                dataLength = Math.Min(dataLength - dataPosition, Range.RangeEndPosition + 1L - dataPosition);

                response.StatusCode = 206;
            }
            else if (Range.IsOpenRangeRequested)
            {
                // For example, start 300 of a 1000-byte stream gives position 300 and length 700.
                dataPosition = Range.RangeStartPosition;
                dataLength -= dataPosition;
            }
            else if (Range.IsTailRequested)
            {
                // For example, a 200-byte tail of 1000 bytes gives position 800 and length 200. A
                // 5000-byte tail is clipped to the whole stream, giving position 0 and length
                // 1000.
                long dataTailLength = Math.Min(dataLength, Range.TailLength);
                dataPosition = dataLength - dataTailLength;
                dataLength = dataTailLength;
            }
            else if (Range.IsUnsatisfiableRange)
            {
                // No content length or body is written for an unsatisfiable range; the status
                // alone is the reply.
                response.StatusCode = (int)HttpStatusCode.RequestedRangeNotSatisfiable;
                return;
            }
            else if (Range.IsInvalidRequest || !Range.IsFullStreamRequested)
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }

            // Set before anything is written, and set for HEAD requests too, so a HEAD reply
            // reports the length a GET would send.
            response.ContentLength64 = dataLength;

            try
            {
                using (Stream responseStream = response.OutputStream)
                {
                    using (Stream dataStream = stream.ToStream())
                    {
                        // The stream is positioned before the copy; the copier is also given the
                        // same position and length.
                        dataStream.Seek(dataPosition, System.IO.SeekOrigin.Begin);
                        if (!IsHeadRequest)
                        {
                            try
                            {
                                copier.CopyStream(
                                    dataStream,
                                    responseStream,
                                    dataPosition,
                                    dataLength);
                            }
                            catch (Exception e)
                            {
                                // Copy failures are logged and rethrown; the outer handlers below
                                // then absorb only InvalidOperationException and IOException, and
                                // other exceptions propagate to the caller.
                                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                                throw;
                            }
                        }
                    }

                    responseStream.Close();
                }
                
            }
            catch (InvalidOperationException exc)
            {
                // These errors do not seems to mater and cannot be prevented no matter
                // what we do since the device will be requesting the ending even before
                // we send a response if it it looking for a range that isn't available.
                LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_UBER_DEBUG);
            }
            catch(System.IO.IOException ioe)
            {
                // These errors do not seems to mater and cannot be prevented no matter
                // what we do since the device will be requesting the ending even before
                // we send a response if it it looking for a range that isn't available.
                LogManager.FENRETOLogger.WriteExceptionToLog(ioe, LogConstants.LOG_ID_UBER_DEBUG);
            }
        }

        /// <summary>
        /// Sets the same status as SetUnavailableService but leaves IsDirty unchanged.
        /// </summary>
        public void SetNotListening()
        {
            StatusCode = HttpStatusCode.ServiceUnavailable;
        }

        public void SetUnavailableService()
        {
            IsDirty = true;
            StatusCode = HttpStatusCode.ServiceUnavailable;
        }
    }
}
