namespace CalneVio.Services.Device.HttpControlChannel
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    using log4net;

    using Torrora.Common.Utilities;
    using CalneVio.Services.Logging;
    using CalneVio.Services.QNXDevice.HttpControlChannel;

    /// <summary>
    /// This class is for accessing the file system.  It will query for things like metada, or thumbnails. 
    /// </summary>
    public class MetadataCgiClient : DisposableBase
    {
        /// <summary>
        /// http content type
        /// </summary>
        private const string XmlContentType = "text/xml";
        /// <summary>
        /// controller required query parameters.
        /// </summary>
        private const string QueryParamType = "type";
        /// <summary>
        /// query param type music
        /// </summary>
        private const string QueryParamTypeMusic = "music";
        /// <summary>
        /// query param type picture
        /// </summary>
        private const string QueryParamTypePicture = "picture";
        /// <summary>
        /// query param type video
        /// </summary>
        private const string QueryParamTypeVideo = "video";
        /// <summary>
        /// query param type document
        /// </summary>
        private const string QueryParamTypeDocument = "document";
        /// <summary>
        /// query param type playlist
        /// </summary>
        private const string QueryParamTypePlaylist = "playlist";
        /// <summary>
        /// query param type playlist entries
        /// </summary>
        private const string QueryParamTypePlaylistEntries = "playlistentries";
        /// <summary>
        /// query param type all playlist entries
        /// </summary>
        private const string QueryParamTypeAllPlaylistEntries = "allplaylistentries";
        /// <summary>
        /// query param type thumbnail (just thumbnail, no additional metadata)
        /// </summary>
        private const string QueryParamTypeThumbnail = "thumbnail";
        /// <summary>
        /// query param format
        /// </summary>
        private const string QueryParamFormat = "format";
        /// <summary>
        /// query param format metadata reference
        /// </summary>
        private const string QueryParamFormatRef = "ref";
        /// <summary>
        /// query param format metadata flat structure (i.e. for tracks, albums and artists)
        /// </summary>
        private const string QueryParamFormatFlat = "flat";
        /// <summary>
        /// query param collection type
        /// </summary>
        private const string QueryParamCollection = "collection";
        /// <summary>
        /// query param collection type album
        /// </summary>
        private const string QueryParamCollectionAlbum = "album";
        /// <summary>
        /// query param collection type artist
        /// </summary>
        private const string QueryParamCollectionArtist = "artist";
        /// <summary>
        /// query param collection type genre
        /// </summary>
        private const string QueryParamCollectionGenre = "genre";
        /// <summary>
        /// query param source
        /// </summary>
        private const string QueryParamSource = "source";
        /// <summary>
        /// query param source internal
        /// </summary>
        private const string QueryParamSourceInternal = "internal";
        /// <summary>
        /// query param source removable storage (sd card)
        /// </summary>
        private const string QueryParamSourceSdCard = "sdcard";
        /// <summary>
        /// query param summary: A value of 1 will indicate to return the just a count of the media items
        /// </summary>
        private const string QueryParamSummary = "summary";
        /// <summary>
        /// query param summary value with the meaning yes
        /// </summary>
        private const string QueryParamSummaryTrue = "1";
        /// <summary>
        /// query param file ID
        /// </summary>
        private const string QueryParamFileId = "fid";
        /// <summary>
        /// query param media sort order
        /// </summary>
        private const string QueryParamOrder = "order";
        /// <summary>
        /// query param order value descending
        /// </summary>
        private const string QueryParamOrderDescending = "desc";
        /// <summary>
        /// how many times to request metadata before giving up
        /// </summary>
        private const int MaxRetries = 3;

        /// <summary>
        /// error code reported by the web client when the network request timed out
        /// </summary>
        private const int NetworkTimeoutErrorCode = 6002;

        /// <summary>
        /// error code reported by the device when the session is not valid
        /// </summary>
        private const int BadDeviceSessionErrorCode = 9;

        /// <summary>
        /// The delegate used for device authentication
        /// </summary>
        private readonly Action<WebClientTorroraTablet> _authenticationAction;

        /// <summary>
        /// object used for thread safety when accessing the webClient
        /// </summary>
        private readonly object _lockClient = new object();

        /// <summary>
        /// the base web client
        /// </summary>
        private WebClientTorroraTablet _client;

        /// <summary>
        /// Indicates that the client is currently waiting for the device to become authenticated
        /// </summary>
        private bool _isAuthenticating;

        /// <summary>
        /// object used for thread safety when accessing the _isAuthenticating
        /// </summary>
        private readonly object _isAuthenticatingLock = new object();

        /// <summary>
        /// An event used for signaling that the delegate has been called and the device is authenticated 
        /// with the device and now able to continue processing.
        /// </summary>
        private readonly ManualResetEventSlim _authenticationEvent = new ManualResetEventSlim();

        /// <summary>
        /// A cancellationToken that is used to signal that the session is shutting down and all operations
        /// being waited for are canceled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationSource = new CancellationTokenSource();

        /// <summary>
        /// Constructs the metadata cgi request client with a client
        /// </summary>
        /// <param name="client">http client</param>
        /// <param name="authenticationAction">The authentication delegate used to authenticate against the device. This delegate should block until the device becomes optimistically authenticated.</param>
        public MetadataCgiClient(WebClientTorroraTablet client, Action<WebClientTorroraTablet> authenticationAction)
        {
            // The delegate is stored before the client is set so it is in place before any request
            // can trigger re-authentication.
            _authenticationAction = authenticationAction;
            UpdateWebClient(client);
        }

        /// <summary>
        /// Updates the web client used by this class.
        /// </summary>
        /// <param name="client">new WebClientTorroraTablet being used</param>
        public void UpdateWebClient(WebClientTorroraTablet client)
        {
            // Passing null is allowed and is how callers detach the client; later requests then
            // return null or false without contacting the device.
            LogService.Logger.InfoFormat("[UpdateWebClient] Client: {0}", client != null ? client.HostAddress : "null");
            WebClient = client;
        }

        /// <summary>
        /// Gets or sets the web client in a thread safe manner
        /// </summary>
        private WebClientTorroraTablet WebClient
        {
            // Reads and writes go through _lockClient so a request loop sees either the old client
            // or the new one, never a torn assignment.
            get
            {
                lock (_lockClient)
                {
                    return _client;
                }
            }

            set
            {
                lock (_lockClient)
                {
                    _client = value;
                }
            }
        }

        /// <summary>
        /// Optimistically checks to see if the media sharing cgi client has updated its client
        /// If this is true, then this instance of the MetadataCGIClient is no longer valid.
        /// </summary>
        /// <param name="client">the client to compare</param>
        /// <returns>true if the client is being used has been updated</returns>

        public bool IsUsingWebClient(WebClientTorroraTablet client)
        {
            lock (_lockClient)
            {
                // A null argument never matches, even when the current client is also null.
                if (client == null)
                {
                    return false;
                }
                // Compared under the same lock as the setter so the answer reflects the client at
                // this moment.
                return client.Equals(_client);
            }
        }

        /// <summary>
        /// Generates an http request string to request pictures meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetPicturesMetadata(MetadataSource source)
        {
            // Pictures, documents, videos and tracks ask for descending order; album, artist,
            // genre and playlist queries send no order parameter.
            var nameValueCollection = new NameValueCollection
            {
                { QueryParamType, QueryParamTypePicture },
                { QueryParamSource, GetParamSourceValue(source) },
                { QueryParamOrder, QueryParamOrderDescending },
            };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request documents meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetDocumentsMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
            {
                { QueryParamType, QueryParamTypeDocument },
                { QueryParamSource, GetParamSourceValue(source) },
                { QueryParamOrder, QueryParamOrderDescending },
            };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request videos meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetVideosMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
            {
                { QueryParamType, QueryParamTypeVideo },
                { QueryParamSource, GetParamSourceValue(source) },
                { QueryParamOrder, QueryParamOrderDescending },
            };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request track meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetTrackMetadata(MetadataSource source)
        {
            // The flat format is used here, while GetTrackReferenceMetadata sends the ref format
            // for the same music type.
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypeMusic },
                                                 { QueryParamFormat, QueryParamFormatFlat },
                                                 { QueryParamSource, GetParamSourceValue(source) },
                                                 { QueryParamOrder, QueryParamOrderDescending },
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request track reference meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetTrackReferenceMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypeMusic },
                                                 { QueryParamFormat, QueryParamFormatRef },
                                                 { QueryParamSource, GetParamSourceValue(source) },
                                                 { QueryParamOrder, QueryParamOrderDescending },
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request album meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetAlbumMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypeMusic },
                                                 { QueryParamCollection, QueryParamCollectionAlbum },
                                                 { QueryParamSource, GetParamSourceValue(source) }
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request artist meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetArtistMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypeMusic },
                                                 { QueryParamCollection, QueryParamCollectionArtist },
                                                 { QueryParamSource, GetParamSourceValue(source) }
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request playlist meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetPlaylistMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypePlaylist },
                                                 { QueryParamSource, GetParamSourceValue(source) }
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request playlist track meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <param name="includeAllEntries">flag to include full metadata block for each entry</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetPlaylistTrackMetadata(MetadataSource source, bool includeAllEntries)
        {
            // The type value alone decides whether every entry carries its full metadata block or
            // only the playlist entries.
            var type = includeAllEntries ? QueryParamTypeAllPlaylistEntries : QueryParamTypePlaylistEntries;

            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, type },
                                                 { QueryParamSource, GetParamSourceValue(source) }
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Generates an http request string to request genre meta information
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>http request string</returns>
        public MetadataResultReader GetGenreMetadata(MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                             {
                                                 { QueryParamType, QueryParamTypeMusic },
                                                 { QueryParamCollection, QueryParamCollectionGenre },
                                                 { QueryParamSource, GetParamSourceValue(source) }
                                             };

            return MakeRequestForMetadata(nameValueCollection);
        }

        /// <summary>
        /// Gets the media count meta information.  This method will only return meta information
        /// about image, video or document if the media features are present on the device.  This method
        /// will always return music meta count.
        /// </summary>
        /// <param name="source">source of the device storage</param>
        /// <returns>text from the http request that represents the meta information</returns>
        public Stream GetMediaCountMetadata(MetadataSource source)
        {
            // No type parameter is sent here; the summary flag alone asks the device for counts
            // instead of item lists.
            var nameValueCollection = new NameValueCollection
                                           {
                                               { QueryParamSummary, QueryParamSummaryTrue },
                                               { QueryParamSource, GetParamSourceValue(source) }
                                           };

            // Returns null when every retry fails, the client is gone or the client is shutting
            // down.
            MetadataResultReader response = MakeRequestForMetadata(nameValueCollection);

            if (response == null)
            {
                return null;
            }

            // The reader's characters are re-encoded as UTF-8 into memory, so the caller gets a
            // byte stream without the XML wrapper.
            return CopyToStream(response);
        }

        /// <summary>
        /// Gets the thumbnail image from the device.
        /// </summary>
        /// <param name="id">file id</param>
        /// <param name="source">media source</param>
        /// <returns>Stream containing the image</returns>
        public MemoryStream GetPictureThumbnail(long id, MetadataSource source)
        {
            var nameValueCollection = new NameValueCollection
                                           {
                                               { QueryParamType, QueryParamTypeThumbnail }, 
                                               { QueryParamFileId, id.ToString() }, 
                                               { QueryParamSource, GetParamSourceValue(source) }
                                           };

            // Only WebException is swallowed here, so a missing thumbnail yields null rather than
            // an error; other exceptions still propagate.
            try
            {
                return RequestImageStream(nameValueCollection);
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the album art image for an album.
        /// </summary>
        /// <param name="id">file id</param>
        /// <param name="source">media source</param>
        /// <returns>Stream containing the image</returns>
        public MemoryStream GetAlbumArt(long id, MetadataSource source)
        {
            // This uses the same thumbnail request as GetPictureThumbnail, but a WebException is
            // not caught here and reaches the caller.
            var nameValueCollection = new NameValueCollection
                                           {
                                               { QueryParamType, QueryParamTypeThumbnail },
                                               { QueryParamFileId, id.ToString() },
                                               { QueryParamSource, GetParamSourceValue(source) }
                                           };
            return RequestImageStream(nameValueCollection);
        }

        /// <summary>
        /// Sends a get dynamic properties request to the tablet.
        /// </summary>
        /// <param name="deviceHasPower">Output value of false if the tablet is not getting power or battery</param>
        /// <returns>false if the power could not be determined</returns>
        public bool TryGetDeviceHavePower(out bool deviceHasPower)
        {
            // The out value is false on every early return, so callers must check the return value
            // before trusting it.
            deviceHasPower = false;
            var client = WebClient;
            if (client == null)
            {
                return false;
            }

            // This call goes straight to the client once, with no retry and no re-authentication
            // loop.
            var result = client.SendCommand(CommandType.GetDynamicProperties, null, true, false);
            var value = string.Empty;
            string success = WebResultParser.GetNodeString(result, "Status", ref value);
            if (success == "Error")
            {
                return false;
            }
            // The same ref buffer is reused for both lookups; only the returned string is
            // examined.
            var powerValue = WebResultParser.GetNodeString(result, "HasPower", ref value);
            if (powerValue == null)
            {
                return false;
            }

            // Anything that bool.TryParse rejects, such as "yes" or "1", counts as undetermined
            // and returns false.
            return bool.TryParse(powerValue, out deviceHasPower);
        }

        /// <summary>
        /// Translates a metadata source to an http query string
        /// </summary>
        /// <param name="source">source to translate</param>
        /// <returns>web query string.</returns>
        private string GetParamSourceValue(MetadataSource source)
        {
            // MetadataSource is treated as flags. Exactly one of SdCard or Internal must be set;
            // both or neither fails the assertion with InvalidOperationException.
            bool isSdCard = (source & MetadataSource.SdCard) == MetadataSource.SdCard;
            bool isInternal = (source & MetadataSource.Internal) == MetadataSource.Internal;

            Validate.AssertIsTrue<InvalidOperationException>(isSdCard ^ isInternal);

            // Once the assertion passes, not being SD card implies internal.
            return !isSdCard ? QueryParamSourceInternal : QueryParamSourceSdCard;
        }

        /// <summary>
        /// Requests metadata with the provided name value collection.  Will attempt to recover if it fails.
        /// </summary>
        /// <param name="nameValueCollection">query string to search for the metadata.</param>
        /// <returns>text from the request</returns>
        private MetadataResultReader MakeRequestForMetadata(NameValueCollection nameValueCollection)
        {
            string contentType = string.Empty;
            int retry = 0;
            // The client is re-read on every attempt so a client swapped in by UpdateWebClient or
            // EnsureAuthenticated is used on the next try.
            WebClientTorroraTablet currentClient = null;

            // There are at most MaxRetries (3) attempts. Disposing cancels the source and ends the
            // loop before the next attempt.
            while (retry < MaxRetries && !_cancellationSource.IsCancellationRequested)
            {
                int errorCode = 0;
                currentClient = WebClient;
                
                if (currentClient == null)
                {
                    // No client, this must be a shutdown
                    return null;
                }

                // The timeout is 10 seconds per attempt, so three timeouts block for about 30
                // seconds before returning null.
                Stream response = currentClient.SendStreamCommand(CommandType.GetDeviceMetaData, nameValueCollection, 10000, ref errorCode, ref contentType);

                // A timeout or missing stream is retried as is, without re-authenticating.
                if (errorCode == NetworkTimeoutErrorCode || response == null)
                {
                    retry++;
                }
                else
                {
                    // errorCode is overwritten with the device's error code when the XML carries
                    // no metadata, which drives the session check below.
                    MetadataResultReader metadataResult = GetJsonMetadataReader(response, ref errorCode);
                    if (metadataResult != null)
                    {
                        return metadataResult;
                    }

                    // we didn't get valid data back on this attempt.
                    retry++;
                    // Only the bad-session code triggers re-authentication; other device errors
                    // just use up a retry.
                    if (errorCode == BadDeviceSessionErrorCode)
                    {
                        EnsureAuthenticated();
                    }
                }
            }

            // If the first response stream is not a valid result it is not disposed here before
            // the next attempt.
            return null;
        }

        /// <summary>
        /// Optimistically checks to see if the client is considered recently authenticated and if it isn't authenticated, the authentication callback is called.
        /// </summary>
        /// <returns>True if the device is optimistically authenticated</returns>
        public bool EnsureAuthenticated()
        {
            bool shouldAuthenticate;
            // Only the first caller to find no authentication running becomes the authenticator.
            // The event is reset under the lock so later callers block until it finishes.
            lock (_isAuthenticatingLock)
            {
                shouldAuthenticate = !_isAuthenticating;
                if (shouldAuthenticate)
                {
                    _isAuthenticating = true;
                    _authenticationEvent.Reset();
                }
            }

            if (shouldAuthenticate)
            {
                try
                {
                    // The delegate receives the client current at this moment and is expected to
                    // block until the device is authenticated.
                    _authenticationAction(WebClient);
                    lock (_isAuthenticatingLock)
                    {
                        _isAuthenticating = false;
                    }
                }
                catch (WebException)
                {
                    // A WebException clears _isAuthenticating, so a later caller runs the
                    // delegate again. The finally block sets the event to release waiting callers.
                    lock (_isAuthenticatingLock)
                    {
                        _isAuthenticating = false;
                    }
                    return false;
                }
                finally
                {
                    // This is set on success and on every exception, so waiting threads are always
                    // released once the authenticator finishes.
                    _authenticationEvent.Set();
                }
            }
            else
            {
                // This throws OperationCanceledException if the client is disposed while waiting.
                // The other caller's success is assumed, not checked.
                _authenticationEvent.Wait(_cancellationSource.Token);
            }

            return true;
        }

        /// <summary>
        /// Validates the contents of a request to determine if the result is a XML stream
        /// </summary>
        /// <param name="xmlStream">web response stream</param>
        /// <param name="errorCode">error code value</param>
        /// <returns>return the json reader, if the results contains a stream</returns>
        private MetadataResultReader GetJsonMetadataReader(Stream xmlStream, ref int errorCode)
        {
            // The constructor reads ahead to the start tag, so HasMetadata is known as soon as it
            // returns.
            var result = new MetadataResultReader(xmlStream);
            if (!result.HasMetadata)
            {
                // On failure the reader is dropped without being disposed; only the caller's retry
                // logic continues.
                LogService.Logger.ErrorFormat("[GetJsonMetadataReader] Error Code: {0}, Error Message: {1}", result.ErrorCode, result.ErrorMessage);
                errorCode = result.ErrorCode;
                return null;
            }
            return result;
        }

        /// <summary>
        /// Sends the provided nameValueCollection to the device as an http request in order
        /// to request an image meta information.  If the response is successful (i.e. no error)
        /// then the response stream will be copied to memory and that copied stream returned.  A MemoryStream
        /// is returned so that the underlying transport stream can disposed/closed.
        /// </summary>
        /// <param name="nameValueCollection">query parameters to send as an http request</param>
        /// <returns>image stream</returns>
        private MemoryStream RequestImageStream(NameValueCollection nameValueCollection)
        {
            // Images get twice the 10-second timeout used for metadata requests.
            const int Timeout = 20000; // cutoff after 20 seconds
            int errorCode = 0;
            var contentType = string.Empty;

            int retry = 0;
            while (retry < MaxRetries && !_cancellationSource.IsCancellationRequested)
            {
                var currentClient = WebClient;

                if (currentClient == null)
                {
                    return null;
                }

                // The using block disposes the transport stream on every path, including the
                // continue after re-authentication.
                using (Stream response = currentClient.SendStreamCommand(CommandType.GetDeviceMetaData, nameValueCollection, Timeout, ref errorCode, ref contentType))
                {
                    // Unlike the metadata path, a timeout here gives up immediately instead of
                    // retrying.
                    if (errorCode == NetworkTimeoutErrorCode)
                    {
                        LogService.Logger.ErrorFormat("[RequestImageStream] Error: {0}", errorCode);

                        return null;
                    }
                    
                    // Only the session error uses up a retry, so at most three re-authentication
                    // attempts are made.
                    if (errorCode == BadDeviceSessionErrorCode)
                    {
                        EnsureAuthenticated();
                        retry++;
                        continue;
                    }

                    // The device answers with XML when it has no image; anything else is treated
                    // as image bytes.
                    if (contentType.Equals(XmlContentType))
                    {
                        // Error, probably no thumbnnail found. We just return null here. The important
                        // part is that the stream is closed now.
                        return null;
                    }

                    return CopyStreamToMemory(response);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the stream and copies it to a new memory stream.
        /// </summary>
        /// <param name="response">response stream</param>
        /// <returns>memory copy of the provided stream.</returns>
        private MemoryStream CopyStreamToMemory(Stream response)
        {
            var buffer = new byte[1024];
            int size;

            var result = new MemoryStream();

            // A null stream produces an empty result and so returns null.
            if (response != null)
            {
                while ((size = response.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, size);
                }
            }

            // The position is rewound so callers read from the start; an empty copy returns null
            // instead of a zero-length stream.
            result.Position = 0;
            if (result.Length <= 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Copies a stream reader to a new memory stream.
        /// </summary>
        /// <param name="response">response stream</param>
        /// <returns>memory copy of the provided stream reader</returns>
        private MemoryStream CopyToStream(MetadataResultReader response)
        {
            var buffer = new char[1024];
            int size;

            var result = new MemoryStream();

            // Read is called with 1024-character chunks, well within the reader's 4096-character
            // limit.
            while ((size = response.Read(buffer, 0, buffer.Length)) > 0)
            {
                var encodedBytes = UTF8Encoding.UTF8.GetBytes(buffer, 0, size);
                result.Write(encodedBytes, 0, encodedBytes.Length);
            }

            result.Position = 0;
            // A result with no characters between the CDATA markers returns null.
            if (result.Length <= 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Dispose managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if disposing managed resources, false if just releasing unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling stops the retry loops and releases threads waiting in
                // EnsureAuthenticated; the web client is not disposed here.
                _cancellationSource.Cancel();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A helper class to instantiate a log4net log
        /// </summary>
        internal static class LogService
        {
            /// <summary>
            /// Log object
            /// </summary>
            internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.Device.MetadataCgiClient");
        }
    }
}
