/*
 * Sets up the media sync server's HTTP endpoints, or removes them when given uninstall. Each of
 * two addresses, one plain and one SSL, gets a URL access reservation and a firewall opening, and
 * the SSL one is bound to a certificate, which is created first if none is found. The exit code is
 * 0 on success and 1 after any exception, whose text goes to the console.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace CalneVio.HttpServerSetup
{
    /// <summary>
    /// Started elevated by the media module with "install" (CalneVio.Media EnableMobileSyncViewModel): readies the media sync
    /// server's addresses (Torrora.Media.Sync MediaHttpListener.MediaSyncListenUrl1/2); "uninstall" takes it all back.
    /// </summary>
    internal static class Program
    {
        private const string KeyContainer = "GallaVia Media Sync";
        private const string SerialNumberKey = "Software\\ZalroLia\\GallaVia Media Sync";

        /// <summary>
        /// Install and uninstall both build this same list, so the addresses removed match the ones
        /// added; only the port 4482 entry uses SSL.
        /// </summary>
        private static HttpAddress[] MediaSyncAddresses()
        {
            return new[]
            {
                new HttpAddress(false, "+", 4481, "/mediasync/") { FirewallExceptionDescription = "GallaVia Media Sync" },
                new HttpAddress(true, "+", 4482, "/mediasync/") { FirewallExceptionDescription = "GallaVia Media Sync (SSL)" }
            };
        }

        private static int Main(string[] args)
        {
            HttpAddress[] addresses = MediaSyncAddresses();
            try
            {
                // Only an exact first argument of uninstall removes; any other argument, or none,
                // installs.
                if (args.Length > 0 && args[0] == "uninstall")
                {
                    foreach (HttpAddress address in addresses)
                        HttpServerRegistration.RemoveUserAccess(address);
                    WindowsFirewall.ClosePortsForMediaSync(addresses);
                    CertificateStore.DeleteAllOurCertificates();
                    return 0;
                }

                X509Certificate2 cert = CertificateStore.PreferredCertificate();
                if (cert == null)
                {
                    // Our certificates are the one whose serial number the registry holds.
                    CertificateStore.DeleteAllOurCertificates();
                    string serialNumber = CertificateFactory.CreateSelfSignedCertExpiringInDays(365, KeyContainer);
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SerialNumberKey))
                        key.SetValue("SerialNumber", serialNumber);
                    // Looked up again after the registry write; if this still gave null,
                    // GetCertHash below would throw and the run would exit with 1.
                    cert = CertificateStore.PreferredCertificate();
                }

                foreach (HttpAddress address in addresses)
                {
                    HttpServerRegistration.BindUserAccess(address);
                    if (address.UseSsl)
                        HttpServerRegistration.BindCertificate(address, cert.GetCertHash());
                }
                WindowsFirewall.OpenPortsForMediaSync(addresses);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return 1;
            }
        }
    }
}
