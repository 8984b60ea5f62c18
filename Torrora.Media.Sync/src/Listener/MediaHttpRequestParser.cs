/*
 * Classifies an incoming HTTP listener request by its URL path depth, HTTP method and file
 * extension. It also exposes the auth and id headers and the path's media-type and library
 * segments. The constructor does all parsing up front: it reads the auth header, then runs
 * GetRequestType, which first fills the segment fields from the URI and then picks a
 * MediaHttpRequestType. Header helpers read the request's header collection on demand, so absent
 * headers come back as null.
 */
using System.Net;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.Listener {
    public class MediaHttpRequestParser {
        private readonly HttpListenerRequest _request;
        private string _librarySegment;
        private string _mediaTypeSegment;

        public MediaHttpRequestParser(HttpListenerRequest request) {
            _request = request;
            // The auth header must be read before GetRequestType runs, because a three-segment
            // path is classified as Troubleshooting or Ping depending on whether this token is
            // null.
            DeviceToken = request.Headers["x-mediasync-client-auth"];
            RequestType = GetRequestType();
            Pin = request.Headers["x-mediasync-client-id"];
        }

        public string MediaType {
            get { return _mediaTypeSegment; }
        }

        public string LibraryId {
            get { return _librarySegment; }
        }

        public string DeviceToken { get; set; }
        public string Pin { get; set; }

        private string AcceptEncoding {
            get { return _request.Headers["Accept-Encoding"]; }
        }

        private string ContentEncoding {
            get { return _request.Headers["Content-Encoding"]; }
        }

        public MediaHttpRequestType RequestType { get; set; }

        /// <summary>
        /// Matches any Accept-Encoding value containing the case-sensitive substring "gzip", so
        /// "deflate, gzip" returns true and a missing header returns false.
        /// </summary>
        public bool AcceptEncodingIsGZip() {
            string headerToCheck = AcceptEncoding;
            if (headerToCheck != null && headerToCheck.Contains("gzip"))
                return true;
            return false;
        }

        public VersionInfo GetRequestVersion() {
            string versionInfo = GetHeader("x-mediasync-supportedprotocolversions");
            if (string.IsNullOrEmpty(versionInfo))
                return new VersionInfo("6.0"); // if they don't send over the header we assume 6.0
            return new VersionInfo(versionInfo);
        }

        /// <summary>
        /// Same substring test as AcceptEncodingIsGZip, applied to the Content-Encoding header of
        /// the request body.
        /// </summary>
        public bool IsContentEncodingGZip() {
            string headerToCheck = ContentEncoding;
            if (headerToCheck != null && headerToCheck.Contains("gzip"))
                return true;
            return false;
        }

        public string GetHeader(string headerName) {
            return _request.Headers[headerName];
        }

        private MediaHttpRequestType GetRequestType() {
            SetPropertiesFromUri(_request.Url);
            // Uri.Segments counts the root "/" as the first segment, so "/a/music/42.tle" yields
            // four segments: "/", "a/", "music/", "42.tle".
            switch (_request.Url.Segments.Length) {
                case 3:
                    if (DeviceToken == null) {
                        return MediaHttpRequestType.Troubleshooting;
                    }
                    return MediaHttpRequestType.Ping;
                case 4:
                    // Splits off any extension: "42.art" becomes ["42", "art"] and the library
                    // segment is reduced to "42", while a plain "42" leaves one element and takes
                    // the else branch.
                    string[] segments = _librarySegment.Split('.');
                    if (segments.Length > 1) {
                        // If we have more than one we undoubtedly have an extension
                        _librarySegment = segments[0];
                        if (segments[1] == "art") {
                            if (_request.HttpMethod == "GET") {
                                return MediaHttpRequestType.AlbumArtDownload;
                            }
                            if (_request.HttpMethod == "POST") {
                                return MediaHttpRequestType.AlbumArtDownloadConfirmation;
                            }
                        }
                        if (segments[1] == "tle") {
                            return MediaHttpRequestType.LibraryUpdateConfirmation;
                        }
                        if (segments[1] == "inc") {
                            return MediaHttpRequestType.IncrementalLibraryUpdate;
                        }
                    }
                    else {
                        // We have an Id of a library we want to get an update on.
                        if (_request.HttpMethod == "GET") {
                            return MediaHttpRequestType.LibraryUpdate;
                        }
                        if (_request.HttpMethod == "HEAD") {
                            return MediaHttpRequestType.LibraryQuery;
                        }
                        if (_request.HttpMethod == "POST") {
                            return MediaHttpRequestType.LibraryUpdateWithChanges;
                        }
                    }
                    // Reached when an extension is unrecognised or the method does not match its
                    // branch, so the request resolves to Unknown.
                    break;
                case 5:
                    if (_request.Url.Segments.Length == 5) {
                        if (_request.HttpMethod == "GET") {
                            return MediaHttpRequestType.TrackDownload;
                        }
                        if (_request.HttpMethod == "HEAD") {
                            return MediaHttpRequestType.TrackMetadata;
                        }
                        if (_request.HttpMethod == "POST") {
                            return MediaHttpRequestType.TrackDownloadComplete;
                        }
                    }
                    break;
            }
            return MediaHttpRequestType.Unknown;
        }

        /// <summary>
        /// Stores the third trimmed segment as the media type and the fourth as the library
        /// segment. It returns at the fifth, so deeper paths keep only these two and shorter paths
        /// leave the fields null.
        /// </summary>
        private void SetPropertiesFromUri(System.Uri requestedUri) {
            int index = 0;
            foreach (string segment in requestedUri.Segments) {
                // TrimEnd removes the trailing slash that Uri.Segments keeps on every segment but
                // the last, so "music/" becomes "music".
                string trimmedSegment = segment.TrimEnd('/');
                bool breakLoop = false;
                index++;
                switch (index) {
                    case 3:
                        _mediaTypeSegment = trimmedSegment;
                        break;
                    case 4:
                        _librarySegment = trimmedSegment;
                        break;
                    case 1:
                    case 2:
                        break;
                    default:
                        breakLoop = true;
                        break;
                }
                if (breakLoop) {
                    return;
                }
            }
        }
    }
}
