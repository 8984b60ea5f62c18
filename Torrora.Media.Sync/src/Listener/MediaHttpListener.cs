/*
 * Serves the media sync HTTP endpoint. A thread-pool task loops: it starts one asynchronous accept
 * with BeginGetContext, then blocks on an AutoResetEvent that the accept callback signals once
 * EndGetContext returns, so the next accept begins while the current request is still being
 * handled. Each accepted request is parsed, reported through IpAddressRequested, authenticated,
 * and dispatched by request type to an event whose handlers fill in a response object, which is
 * then written with a freshly created stream copier. Dispose sets a flag, closes the listener and
 * signals the event so the loop can exit. A failed construction leaves IsSupported false, and
 * Listen refuses to run in that case.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using System.Threading;
using CalneVio.Services.Tasks;

namespace Torrora.Media.Sync.Listener
{
    public sealed class MediaHttpListener : DisposableBase
    {
        public delegate bool AuthenticCheck(string pin, string token);
        internal delegate bool LibraryChangeCheck(string devicePin, string md5Hash, VersionInfo requestVersion);
        
        /// <summary>
        /// The + host matches any host name on the port: 4481 carries plain HTTP and 4482 HTTPS.
        /// </summary>
        public const string MediaSyncListenUrl1 = "http://+:4481/mediasync/";
        public const string MediaSyncListenUrl2 = "https://+:4482/mediasync/";

        /// <summary>
        /// The factories feed the private constructor; the public constructor always passes the
        /// Simple implementations.
        /// </summary>
        public interface IHttpListenerFactory
        {
            HttpListener CreateListener(string listenUrl, AuthenticationSchemes auth);
        }

        public interface IStreamCopierFactory
        {
            StreamCopier CreateCopier();
        }

        private readonly IStreamCopierFactory _copierFactory;
        /// <summary>
        /// Null when creation failed in the constructor, in which case IsSupported stays false.
        /// </summary>
        private readonly HttpListener _listener;
        // WaitHandle::Handles are disposed by GC, so no need for IDisposable AsyncWaitHandle.
        private readonly AutoResetEvent _listenForNextRequest = new AutoResetEvent(false);
        /// <summary>
        /// Set at the start of Dispose and read by the accept loop and the callback on other
        /// threads.
        /// </summary>
        private bool _disposing;
        private Task _requestListeningTask;

        public MediaHttpListener(string listenUrl) : this(listenUrl, new SimpleHttpListenerFactory(), new SimpleStreamCopierFactory())
        {
        }

        /// <summary>
        /// A PlatformNotSupportedException, HttpListenerException or Win32Exception from creation
        /// is logged and leaves the listener null. IsSupported is set only after CreateListener
        /// returns, so it stays false on those paths. Other exception types propagate to the
        /// caller.
        /// </summary>
        private MediaHttpListener(string listenUrl, IHttpListenerFactory listenerFactory, IStreamCopierFactory streamCopierFactory)
        {
            Validate.ParamNotNull(listenerFactory, "listenerFactory");
            Validate.ParamNotNull(streamCopierFactory, "streamCopierFactory");

            try
            {
                _listener = listenerFactory.CreateListener(listenUrl, AuthenticationSchemes.Anonymous);
                _copierFactory = streamCopierFactory;
                IsSupported = true;
            }
            catch (PlatformNotSupportedException e)
            {
                _listener = null;
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
            }
            catch (HttpListenerException e)
            {
                // Closes a listener only if one was already assigned before the failure.
                if (_listener != null)
                {
                    _listener.Close();
                    _listener = null;
                }
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.FailedResponseWrite);
            }
            catch (Win32Exception e)
            {
                if (_listener != null)
                {
                    _listener.Close();
                    _listener = null;
                }
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.FailedResponseWrite);
            }
        }

        public class SimpleHttpListenerFactory : IHttpListenerFactory
        {
            public HttpListener CreateListener(string listenUrl, AuthenticationSchemes auth)
            {
                // IgnoreWriteExceptions makes HttpListener swallow errors raised while writing a
                // response, such as a client disconnecting mid-transfer.
                HttpListener listener = new HttpListener
                {
                    Prefixes = { listenUrl },
                    AuthenticationSchemes = auth,
                    IgnoreWriteExceptions = true
                };
                return listener;
            }
        }
        
        public class SimpleStreamCopierFactory : IStreamCopierFactory
        {
            /// <summary>
            /// The default buffer is 1024 * 1024 = 1,048,576 bytes.
            /// </summary>
            public SimpleStreamCopierFactory() : this(1024 * 1024)
            {
            }

            public SimpleStreamCopierFactory(int bufferSize)
            {
                Validate.ParamGreaterThanZero(bufferSize, "bufferSize");
                BufferSize = bufferSize;
            }

            public int BufferSize { get; private set; }

            /// <summary>
            /// Each copier gets its own new buffer, so every response written allocates BufferSize
            /// bytes.
            /// </summary>
            public StreamCopier CreateCopier()
            {
                return new StreamCopier(new byte[BufferSize]);
            }
        }

        public event EventHandler<MediaItemRequestEventArgs> OnItemRequest;
        public event EventHandler<MediaItemSentEventArgs> ItemSent;
        public event EventHandler WifiRequestComplete;
        public event EventHandler WifiRequestReceived;
        public event EventHandler<LibraryUpdateRequestEventArgs> LibraryUpdateRequested;
        public event EventHandler<AlbumArtRequestEventArgs> AlbumArtRequested;
        public event EventHandler<AlbumArtCompleteEventArgs> AlbumArtComplete;
        public event EventHandler<LibraryQueryEventArgs> LibraryQueryRequested;
        public event EventHandler<IpAddressRequestEventArgs> IpAddressRequested;
        public event EventHandler<IncrementalLibraryUpdateRequestEventArgs> IncrementalUpdateRequested;
        /// <summary>
        /// Optional. When set, it replaces the per-type defaults in AuthenticateClient.
        /// </summary>
        public AuthenticCheck Authenticate { get; set; }

        public bool IsSupported { get; private set; }

        /// <summary>
        /// The flag is set before closing so that callbacks triggered by Close see it and return.
        /// Signalling the event releases the loop from WaitOne, so it re-checks its condition and
        /// exits.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposing = true;
            if (disposing)
            {
                if (_listener != null)
                {
                    _listener.Close();
                }
                _listenForNextRequest.Set();
            }
            base.Dispose(disposing);
        }

        public void Listen()
        {
            // Throws InvalidOperationException when construction failed, which keeps the null
            // listener below from being touched.
            Validate.AssertIsTrue<InvalidOperationException>(IsSupported);
            if (!_listener.IsListening)
            {
                _listener.Start();
                // Only one loop task is created per instance, on the first Listen that starts the
                // listener.
                if (_requestListeningTask == null)
                {
                    _requestListeningTask = new Task("Listen_For_Requests");
                    _requestListeningTask.AddOperation(new Operation(delegate()
                    {
                        // Each pass begins exactly one accept and then waits for the callback's
                        // signal, so at most one BeginGetContext is outstanding at a time.
                        while (!_disposing && !this.IsDisposed && this._listener.IsListening)
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "listening for next request" });
                            _listener.BeginGetContext(Request, _listener);
                            _listenForNextRequest.WaitOne();
                        }
                    }));
                    _requestListeningTask.RunOnThreadPool();
                }
            }
        }

        /// <summary>
        /// Runs on the accept callback thread. It signals the loop as soon as EndGetContext
        /// finishes, whether it succeeded or not, and only then processes the request. Long
        /// transfers therefore do not block further accepts, and several requests can be in
        /// progress at once.
        /// </summary>
        private void Request(IAsyncResult result)
        {
            // If we're disposing or disposed or not listening, don't process the request
            if (_disposing || base.IsDisposed || !_listener.IsListening || !result.IsCompleted)
            {
                // This early return does not signal the event; when disposing, Dispose has already
                // set it.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "ignored request" });
                return;
            }

            Eventer.Raise(this, WifiRequestReceived);
            HttpListenerContext context = null;

            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception e)
            {
                // A failed EndGetContext leaves context null, so the completion event is raised
                // here instead of in the processing block below.
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
                Eventer.Raise(this, WifiRequestComplete);
            }
            finally
            {
                _listenForNextRequest.Set();
            }

            if (context != null)
            {
                try
                {
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;
                    try
                    {
                        ProcessRequest(request, response);
                    }
                    finally
                    {
                        // The response is closed even when ProcessRequest throws, so the client is
                        // not left waiting.
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
                catch (ObjectDisposedException e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
                }
                catch (HttpListenerException e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
                }
                catch (Exception e)
                {
                    // Every exception from processing is logged, and none is rethrown out of the
                    // callback.
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
                }
                finally
                {
                    Eventer.Raise(this, WifiRequestComplete);
                }
            }
        }

        /// <summary>
        /// Starts from 405, so a request type with no case below, or a TrackDownloadComplete that
        /// carries a body, is answered with MethodNotAllowed. Handlers raised per type fill in a
        /// response object, and this method then writes it.
        /// </summary>
        private void ProcessRequest(HttpListenerRequest request, HttpListenerResponse response)
        {
            MediaHttpRequestParser parser = new MediaHttpRequestParser(request);
            response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
            string pin = parser.Pin;

            LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { string.Format("Got Request {0} {1} {2}", request.HttpMethod, request.Url, !request.HasEntityBody ? string.Empty : request.ContentLength64.ToString("G") + " bytes") });

            if (request.RemoteEndPoint != null)
            {
                // Raised before authentication, so handlers see the address and pin of every
                // request, including ones that are then refused.
                IpAddressRequestEventArgs ipAddressRequestEventArgs = new IpAddressRequestEventArgs(request.RemoteEndPoint.Address, pin);
                Eventer.Raise<IpAddressRequestEventArgs, IpAddressRequestEventArgs>(this, IpAddressRequested, ipAddressRequestEventArgs);
            }

            string deviceToken = parser.DeviceToken;
            if (!AuthenticateClient(pin, deviceToken, parser.RequestType))
            {
                // A refused request gets 401 with no body and returns early, skipping the closing
                // log line.
                response.StatusCode = (int)HttpStatusCode.Unauthorized;
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "Authentication failed." });

                response.Close();
                return;
            }

            switch (parser.RequestType)
            {
                case MediaHttpRequestType.Ping:
                case MediaHttpRequestType.Troubleshooting:
                    SendPingResponse(response);
                    break;
                case MediaHttpRequestType.AlbumArtDownloadConfirmation:
                    // The confirmation is answered with 200 and no body; the
                    // AlbumArtUpdateResponse is only handed to the handlers.
                    response.StatusCode = (int)HttpStatusCode.OK;
                    string headerAlbumArtLibraryId = parser.GetHeader("x-mediasync-albumart-id");
                    AlbumArtUpdateResponse albumArtCompleteResponse = new AlbumArtUpdateResponse(request);
                    Eventer.Raise<AlbumArtCompleteEventArgs, AlbumArtCompleteEventArgs>(this, AlbumArtComplete, new AlbumArtCompleteEventArgs(parser.Pin, parser.LibraryId, albumArtCompleteResponse, headerAlbumArtLibraryId));
                    break;
                case MediaHttpRequestType.AlbumArtDownload:
                    AlbumArtUpdateResponse albumArResponse = new AlbumArtUpdateResponse(request);
                    Eventer.Raise<AlbumArtRequestEventArgs,AlbumArtRequestEventArgs>(this, AlbumArtRequested, new AlbumArtRequestEventArgs(parser.Pin, parser.LibraryId, albumArResponse));
                    
                    // If no handler touched the response, the client gets 304 with an empty body
                    // instead of an update.
                    if (!albumArResponse.IsDirty)
                    {
                        response.StatusCode = (int)HttpStatusCode.NotModified;
                        response.ContentLength64 = 0;
                    }
                    else
                    {
                        WriteUpdateResponse(response, albumArResponse);
                    }
                    break;
                case MediaHttpRequestType.LibraryQuery:
                    LibraryQueryEventArgs libraryQueryEventArgs = new LibraryQueryEventArgs(parser.LibraryId);
                    Eventer.Raise<LibraryQueryEventArgs, LibraryQueryEventArgs>(this, LibraryQueryRequested, libraryQueryEventArgs);
                    // The handler sets the status through the event args, and nothing else is
                    // written for this type.
                    response.StatusCode = (int)libraryQueryEventArgs.StatusCode;
                    break;
                case MediaHttpRequestType.IncrementalLibraryUpdate:
                    HttpUpdatesResponse incrementalResponseBuilder = new HttpUpdatesResponse(request);
                    // Compression is chosen from the client's Accept-Encoding before the handlers
                    // build the body.
                    incrementalResponseBuilder.IsCompressed = parser.AcceptEncodingIsGZip();
                    string headerMd5HashIncremental = parser.GetHeader("x-mediasync-library-checksum");
                    Eventer.Raise<IncrementalLibraryUpdateRequestEventArgs, IncrementalLibraryUpdateRequestEventArgs>(this, IncrementalUpdateRequested, new IncrementalLibraryUpdateRequestEventArgs(parser.LibraryId, parser.Pin, headerMd5HashIncremental, incrementalResponseBuilder));
                    // An untouched builder is still written after SetNotListening, so this type
                    // always sends the builder's response.
                    if (!incrementalResponseBuilder.IsDirty)
                    {
                        incrementalResponseBuilder.SetNotListening();
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "responseBuilder is not dirty" });
                    }

                    WriteUpdateResponse(response, incrementalResponseBuilder);
                    break;
                case MediaHttpRequestType.LibraryUpdate:
                case MediaHttpRequestType.LibraryUpdateWithChanges:
                    LibraryUpdatesResponse responseBuilder = new LibraryUpdatesResponse(request);
                    responseBuilder.IsCompressed = parser.AcceptEncodingIsGZip();
                    // The client's checksum is read from the If-Not-Match header and handed to the
                    // handlers alongside the builder.
                    string headerMd5Hash = parser.GetHeader("If-Not-Match");
                    Stream requestStream = null;
                    // Only the WithChanges variant passes the request body on; plain updates give
                    // handlers a null stream.
                    if (parser.RequestType == MediaHttpRequestType.LibraryUpdateWithChanges)
                    {
                        requestStream = request.InputStream;
                    }
                    Eventer.Raise<LibraryUpdateRequestEventArgs, LibraryUpdateRequestEventArgs>(this, LibraryUpdateRequested, new LibraryUpdateRequestEventArgs(requestStream, parser, responseBuilder, headerMd5Hash));
                    if (!responseBuilder.IsDirty)
                    {
                        responseBuilder.SetNotListening();
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "responseBuilder is not dirty" });
                    }
                    WriteUpdateResponse(response, responseBuilder);
                    break;
                case MediaHttpRequestType.TrackMetadata:
                case MediaHttpRequestType.TrackDownload:
                    HttpMediaItemResponse itemResponse = new HttpMediaItemResponse(request);
                    Eventer.Raise<MediaItemRequestEventArgs, MediaItemRequestEventArgs>(this, OnItemRequest, new MediaItemRequestEventArgs(request.Url, itemResponse));
                    
                    if (!itemResponse.IsDirty)
                    {
                        itemResponse.SetNotListening();
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "responseBuilder is not dirty" });
                    }

                    // Set after the handlers run and before sending, which flags TrackMetadata
                    // responses as head requests.
                    itemResponse.IsHeadRequest = (parser.RequestType == MediaHttpRequestType.TrackMetadata);
                    try
                    {
                        // The copier is disposed once the item is sent. ItemSent is raised only
                        // when SendResponse returns without throwing. HttpListenerException is
                        // logged here, while other exceptions reach the catch blocks in Request.
                        using (StreamCopier copier = _copierFactory.CreateCopier())
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "Sending response: " + itemResponse.StatusCode });

                            itemResponse.SendResponse(response, copier);
                            Eventer.Raise<MediaItemSentEventArgs, MediaItemSentEventArgs>(this, ItemSent, new MediaItemSentEventArgs(itemResponse.Item, pin));
                        }
                    }
                    catch (HttpListenerException e)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.FailedResponseWrite);
                    }
                    break;
                case MediaHttpRequestType.TrackDownloadComplete:
                    // A completion report gets 200 only when it has no body; otherwise the status
                    // stays 405.
                    if (request.ContentLength64 == 0)
                    {
                        response.StatusCode = (int)HttpStatusCode.OK;
                    }
                    break;
            }
            
            string responseMessage = "done with request. response: " + response.StatusCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { responseMessage });

            // Closes the response for every type that reaches this point; Request closes it again
            // in its finally block.
            response.Close();
        }

        /// <summary>
        /// Answers Ping and Troubleshooting with 200, the current protocol version header and a
        /// fixed HTML page. Disposing the output stream ends the body.
        /// </summary>
        private static void SendPingResponse(HttpListenerResponse response)
        {
            response.StatusCode = (int)HttpStatusCode.OK;
            response.AddHeader("x-mediasync-supportedprotocolversions", MobileMediaServerHeaders.CurrentProtocolVersion.ToString());

            using (Stream stream = response.OutputStream)
            {
                string str = string.Format("<HTML><HEAD><TITLE>{0}</TITLE></HEAD><BODY>", "Wireless music sync");
	            str += string.Format("<h5> {0} </h5>", "Wireless music sync");
	            str += string.Format("</BODY></HTML>");

                byte[] data = Encoding.UTF8.GetBytes(str);
                stream.Write(data, 0, data.Length);
            }
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.SuccessfulResponse, new string[] { "3-segment success" });
        }

        /// <summary>
        /// Used for the album art, incremental and full update builders. A write failure from
        /// HttpListener is logged and not propagated.
        /// </summary>
        private void WriteUpdateResponse(HttpListenerResponse response, HttpUpdatesResponse responseBuilder)
        {
            try
            {
                using (StreamCopier copier = _copierFactory.CreateCopier())
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.HttpInfo, new string[] { "Writing response " + responseBuilder.StatusCode });
                    responseBuilder.SendResponse(response, copier);
                }
            }
            catch (HttpListenerException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.FailedResponseWrite);
            }
        }

        /// <summary>
        /// Troubleshooting always passes. Without an Authenticate delegate, only Ping,
        /// TrackMetadata, TrackDownload and TrackDownloadComplete pass. With a delegate, the
        /// per-type defaults are ignored: a request passes when the delegate accepts the pin and
        /// token, or when RegistryManager reports that remote auth is not required. For example, a
        /// Ping whose token the delegate rejects, with remote auth required, returns false and gets
        /// 401.
        /// </summary>
        private bool AuthenticateClient(string pin, string deviceToken, MediaHttpRequestType requestType)
        {
            // Check if troubleshooting. No auth required.
            if (requestType == MediaHttpRequestType.Troubleshooting)
            {
                return true;
            }

            // Check for registry override.
            AuthenticCheck authenticate = Authenticate;

            bool allowedByDefault = requestType == MediaHttpRequestType.Ping
                             || requestType == MediaHttpRequestType.TrackMetadata
                             || requestType == MediaHttpRequestType.TrackDownload
                             || requestType == MediaHttpRequestType.TrackDownloadComplete;

            bool authenticated = allowedByDefault;
            if (authenticate != null)
            {
                authenticated = authenticate(pin, deviceToken) || !RegistryManager.IsRemoteAuthRequired();
            }

            return authenticated;
        }
    }
}
