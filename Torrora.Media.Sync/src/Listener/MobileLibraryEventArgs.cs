/*
 * Event argument types for the mobile library listener. They carry the library id, device pin,
 * library hash, client IP address and, where present, the response or status code that goes with a
 * request.
 */
using System;
using System.Net;

namespace Torrora.Media.Sync.Listener
{
    public sealed class IncrementalLibraryUpdateRequestEventArgs : EventArgs
    {
        /// <summary>
        /// No argument is validated, so any of these may be null.
        /// </summary>
        public IncrementalLibraryUpdateRequestEventArgs(string libraryId, string devicePin, string libraryMd5Hash, HttpUpdatesResponse libraryUpdateResponse)
        {
            LibraryId = libraryId;
            DevicePin = devicePin;
            LibraryMd5Hash = libraryMd5Hash;
            Response = libraryUpdateResponse;
        }

        public string LibraryId { get; set; }
        public string DevicePin { get; set; }
        public string LibraryMd5Hash { get; set; }
        public HttpUpdatesResponse Response { get; private set; }
    }

    /// <summary>
    /// The address has a public setter but the device pin is read-only after construction.
    /// </summary>
    public class IpAddressRequestEventArgs : EventArgs
    {
        public IpAddressRequestEventArgs(IPAddress ipAddress, string devicePin)
        {
            IpAddress = ipAddress;
            DevicePin = devicePin;
        }

        public IPAddress IpAddress { get; set; }
        public string DevicePin { get; private set; }
    }

    public class LibraryQueryEventArgs : EventArgs
    {
        public LibraryQueryEventArgs(string libraryId)
        {
            LibraryId = libraryId;
        }
        public string LibraryId { get; set; }
        /// <summary>
        /// A public field rather than a property. It holds the default HttpStatusCode value until
        /// it is assigned.
        /// </summary>
        public HttpStatusCode StatusCode;
    }

    /// <summary>
    /// Has no constructor parameters; every value is set through properties or the public
    /// StatusCode field.
    /// </summary>
    public class LibraryUpdatesCompleteEventArgs : EventArgs
    {
        public string DeviceLibraryHash { get; set; }
        public string LibraryId { get; set; }
        public string DevicePin { get; set; }
        public HttpStatusCode StatusCode;
    }
}
