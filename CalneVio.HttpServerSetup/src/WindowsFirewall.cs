/*
 * Adds and removes Windows Firewall exceptions through the firewall COM objects, which are created
 * from their class IDs and used through the interop interfaces. Each instance fetches the current
 * profile of the local policy once and applies all its changes to it. The static
 * OpenPortsForMediaSync and ClosePortsForMediaSync walk a list of HttpAddress values: for each, an
 * application exception is added or removed when FirewallApplicationName is set, the TCP port is
 * opened or closed, and the UDP port too when IsUdpPortAlso is set. Opened ports are limited to
 * the local subnet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using CalneVio.HttpServerSetup.Interop;

namespace CalneVio.HttpServerSetup
{
    sealed class WindowsFirewall : IDisposable
    {
        /// <summary>
        /// These static readonly fields can use the constants declared below them because const
        /// values are fixed at compile time.
        /// </summary>
        static readonly Type FirewallManager = Type.GetTypeFromCLSID(new Guid(FirewallManagerId));
        static readonly Type FirewallApplication = Type.GetTypeFromCLSID(new Guid(FirewallApplicationId));
        static readonly Type FirewallPort = Type.GetTypeFromCLSID(new Guid(FirewallPortId));

        const string FirewallManagerId = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
        const string FirewallApplicationId = "{EC9846B3-2762-4A6B-A214-6ACB603462D2}";
        const string FirewallPortId = "{0CA545C6-37AD-4A6C-BF92-9F7610067EF5}";

        INetFwProfile _profile;

        static INetFwMgr CreateFirewallManager()
        {
            return (INetFwMgr)Activator.CreateInstance(FirewallManager);
        }

        static INetFwAuthorizedApplication CreateFirewallApplication()
        {
            return (INetFwAuthorizedApplication)Activator.CreateInstance(FirewallApplication);
        }

        static INetFwOpenPort CreateFirewallOpenPort()
        {
            return (INetFwOpenPort)Activator.CreateInstance(FirewallPort);
        }

        public static void OpenPortsForMediaSync(IEnumerable<HttpAddress> addresses)
        {
            // Maps each application path that could not be added to the number of addresses that
            // named it.
            var failedAddresses = new Dictionary<string, int>();
            using (WindowsFirewall fw = new WindowsFirewall())
            {
                foreach (HttpAddress address in addresses)
                {
                    var appName = address.FirewallApplicationName;

                    if (appName != null)
                    {

                        if (!fw.TryAddApplication(address.FirewallApplicationFilePath, appName))
                        {
                            // report exception for missing file(s) after we've completed our updates
                            int count;
                            // A second failure for the same path raises its count from 1 to 2.
                            if (failedAddresses.TryGetValue(address.FirewallApplicationFilePath, out count))
                                count++;
                            else
                                count = 1;

                            failedAddresses[address.FirewallApplicationFilePath] = count;
                        }
                    }

                    var tcpPort = CreateTcpSubnetPort(address.Port, address.FirewallExceptionDescription);
                    // The port is opened even when adding the application exception failed.
                    fw.OpenPort(tcpPort);

                    if (address.IsUdpPortAlso)
                    {
                        var port = CreateUdpSubnetPort(address.Port, address.FirewallExceptionUdpDescription);
                        fw.OpenPort(port);
                    }

                }
            }

            // after our updates are complete, check if any application files were missing
            if (failedAddresses.Count > 0)
            {
                var msg = new StringBuilder();
                msg.AppendFormat("Could not find application(s) for firewall exception. ");
                foreach (var failedAddress in failedAddresses)
                    msg.AppendFormat(CultureInfo.InvariantCulture, "File \"{0}\" ({1})", failedAddress.Key, failedAddress.Value);
                // Thrown only after the using block has ended, so every address has been processed
                // first.
                throw new FileNotFoundException(msg.ToString());
            }
        }

        public static void ClosePortsForMediaSync(IEnumerable<HttpAddress> addresses)
        {
            using (WindowsFirewall fw = new WindowsFirewall())
            {
                foreach (HttpAddress address in addresses)
                {
                    var appName = address.FirewallApplicationName;

                    if (appName != null)
                        fw.RemoveApplication(address.FirewallApplicationFilePath); // ignore errors for missing app

                    // Removal goes by port number and protocol only; the description argument is
                    // not used by CloseTcpPort.
                    fw.CloseTcpPort(address.Port, address.FirewallExceptionUdpDescription);

                    if (address.IsUdpPortAlso)
                        fw.CloseUdpPort(address.Port, address.FirewallExceptionUdpDescription);
                }
            }
        }

        static INetFwProfile GetProfile()
        {
            INetFwMgr fwMgr = CreateFirewallManager();
            INetFwPolicy fwPolicy = fwMgr.LocalPolicy;
            // Changes go to whichever profile is current when the instance is constructed.
            return fwPolicy.CurrentProfile;
        }

        public WindowsFirewall()
        {
            _profile = GetProfile();
        }


        #region IDisposable
        public void Dispose()
        {
            // Only drops the profile reference.
            if (_profile != null)
            {
                _profile = null;
            }
        }
        #endregion

        public bool TryAddApplication(string applicationFilePath, string applicationName)
        {
            INetFwAuthorizedApplications apps = _profile.AuthorizedApplications;

            INetFwAuthorizedApplication app = CreateFirewallApplication();
            app.Name = applicationName;
            try
            {
                // Assigning the path can raise FileNotFoundException; it is written to the console
                // and reported as false, and the application is not added.
                app.ProcessImageFileName = applicationFilePath;
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }

            apps.Add(app);
            return true;
        }

        public void RemoveApplication(string applicationFilePath)
        {
            INetFwAuthorizedApplications apps = _profile.AuthorizedApplications;
            // Applications are removed by file path, not by name.
            apps.Remove(applicationFilePath);
        }


        /// <summary>
        /// Same settings as CreateTcpSubnetPort except the protocol.
        /// </summary>
        public static INetFwOpenPort CreateUdpSubnetPort(int port, string portName)
        {
            INetFwOpenPort ret = CreateFirewallOpenPort();

            ret.Name = portName;
            ret.Port = port;
            ret.Enabled = true;
            ret.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET;
            ret.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            ret.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;


            return ret;
        }

        public static INetFwOpenPort CreateTcpSubnetPort(int port, string portName)
        {
            INetFwOpenPort ret = CreateFirewallOpenPort();

            ret.Name = portName;
            ret.Port = port;
            ret.Enabled = true;
            ret.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET;
            ret.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            ret.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;


            return ret;
        }

        private void OpenPort(INetFwOpenPort port)
        {
            INetFwOpenPorts ports = _profile.GloballyOpenPorts;
            // Adds to the profile's globally open ports, the same list CloseTcpPort and
            // CloseUdpPort remove from.
            ports.Add(port);
        }

        public void CloseTcpPort(int port, string portName)
        {
            INetFwOpenPorts ports = _profile.GloballyOpenPorts;
            ports.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
        }


        public void CloseUdpPort(int port, string portName)
        {
            INetFwOpenPorts ports = _profile.GloballyOpenPorts;
            ports.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
        }

    }
}
