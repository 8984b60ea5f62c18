/*
 * Describes one listening address for an HTTP server together with the firewall settings applied
 * for it, and formats it as a URI. The constructors chain down to the four-argument one,
 * defaulting to no SSL, port 80 and root "/". Every property stays settable after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CalneVio.HttpServerSetup
{
    [SuppressMessage("Microsoft.Usage", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class HttpAddress
    {
        public HttpAddress(string hostId)
            : this(hostId, "/")
        {
            
        }

        public HttpAddress(string hostId, string uriRoot)
            : this(hostId, 80, uriRoot)
        {
            
        }

        public HttpAddress(string hostId, int port, string uriRoot)
            : this(false, hostId, port, uriRoot)
        {
            
        }

        public HttpAddress(bool useSsl, string hostId, int port, string uriRoot)
        {
            UseSsl = useSsl;
            HostId = hostId;
            Port = port;
            UriRoot = uriRoot;
        }
        public int Port { get; set; }
        public bool UseSsl { get; set; }
        public string HostId { get; set; }
        public string UriRoot { get; set; }


        public bool IsUdpPortAlso { get; set; } // also open the same port for UDP

        public string FirewallExceptionDescription { get; set; }
        public string FirewallExceptionUdpDescription { get; set; }
        public string FirewallApplicationName { get; set; } // application exception is only added when this is set
        public string FirewallApplicationFilePath { get; set; }


        public string SslRegisterHostId
        {
            get
            {
                if (!UseSsl)
                    throw new InvalidOperationException();
                if (HostId == "+")
                    return "0.0.0.0"; // see http://msdn.microsoft.com/en-us/library/aa364671.aspx for ssl port registration on Vista/Win 7
                return HostId;
            }
        }

        public string Protocol
        {
            get
            {
                if (!UseSsl)
                    return "http";
                else
                    return "https";
            }
        }
        public string ToUriString()
        {
            return ToUriStringWithProtocolAndHost(Protocol, HostId);
        }

        public string ToUriStringWithProtocol(string protocol)
        {
            return ToUriStringWithProtocolAndHost(protocol, HostId);
        }

        public string ToUriStringWithProtocolAndHost(string protocol, string host)
        {
            return protocol + "://" + host + ":" + Port.ToString(CultureInfo.InvariantCulture) + UriRoot;
        }
    }
}
