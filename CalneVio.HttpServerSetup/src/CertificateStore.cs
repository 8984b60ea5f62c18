/*
 * Wraps the local machine Personal certificate store and picks out the certificates that belong to
 * this setup by comparing each certificate's serial number with a SerialNumber string read from a
 * fixed HKLM registry key. The static helpers open the store read-only or read-write, do their
 * work, and close it through Dispose. Lookups are lazy iterators, so the store opened by
 * OurCertificates stays open until enumeration ends or the enumerator is disposed.
 * PreferredCertificate narrows the matches to currently valid ones and picks the one that expires
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace CalneVio.HttpServerSetup
{
    public sealed class CertificateStore : IDisposable
    {
        private readonly X509Store _store;

        /// <summary>
        /// Registers the certificate with the local machine's Personal store, so we can use the
        /// certificate for SSL.
        /// </summary>
        /// <param name="cert"></param>
        public static void RegisterCertWithMyLocalMachine(X509Certificate2 cert)
        {
            using (var store = MyLocalMachineWriteable())
            {
                store.Add(cert);
            }
        }

        public static CertificateStore MyLocalMachine(OpenFlags flags)
        {
            // The store is opened with the given flags before the wrapper is returned; the caller
            // must dispose it to close the store.
            var factory = new CertificateStore(new X509Store(StoreName.My, StoreLocation.LocalMachine));
            factory._store.Open(flags);
            return factory;
        }

        public static CertificateStore MyLocalMachine()
        {
            return MyLocalMachine(OpenFlags.ReadOnly);
        }

        public static CertificateStore MyLocalMachineWriteable()
        {
            return MyLocalMachine(OpenFlags.ReadWrite);
        }

        private CertificateStore(X509Store store)
        {
            _store = store;
        }

        public void Dispose()
        {
            _store.Close();
        }

        public void Remove(X509Certificate2 cert)
        {
            _store.Remove(cert);
        }

        public void Add(X509Certificate2 cert)
        {
            _store.Add(cert);
        }

        public IEnumerable<X509Certificate2> Certificates
        {
            get
            {
                // Each enumeration reads the store's certificate collection afresh.
                foreach (var cert in _store.Certificates)
                    yield return cert;
            }
        }

        public static void DeleteAllOurCertificates()
        {
            using (var store = MyLocalMachineWriteable())
            {
                // Enumerates the open read-write store itself rather than the read-only
                // OurCertificates(), so removals act on the same store instance.
                foreach (var cert in OurCertificates(store.Certificates))
                {
                    store.Remove(cert);
                }
            }
        }

        public static X509Certificate2 PreferredCertificate()
        {
            // Returns null when nothing matches; of two valid matches, the one with the later
            // NotAfter wins.
            var certs = OurNonExpiredCertificates().OrderByDescending(cert => cert.NotAfter);
            return certs.FirstOrDefault();
        }

        private static IEnumerable<X509Certificate2> OurNonExpiredCertificates()
        {
            foreach (X509Certificate2 cert in OurCertificates())
            {
                if (!IsExpired(cert))
                {
                    yield return cert;
                }
            }
        }

        private static bool IsExpired(X509Certificate2 cert)
        {
            bool isExpired = true;
            DateTime now = DateTime.Now;
            // Strict comparisons: a certificate not yet valid, or with NotBefore or NotAfter
            // exactly equal to now, counts as expired.
            if (cert.NotBefore < now && cert.NotAfter > now)
            {
                isExpired = false;
            }
            return isExpired;
        }

        private static bool IsOurCertificate(X509Certificate2 cert, string serialNumber)
        {
            // A missing registry key or value means no certificate counts as ours.
            if (string.IsNullOrEmpty(serialNumber))
                return false;

            bool isOurCert = false;
            // Ordinal string comparison, so the stored serial must match the certificate's hex
            // string exactly, including letter case.
            if (serialNumber.Equals(cert.SerialNumber))
            {
                isOurCert = true;
            }
            return isOurCert;
        }

        public static IEnumerable<X509Certificate2> OurCertificates()
        {
            using (var store = MyLocalMachine())
            {
                foreach (X509Certificate2 cert in OurCertificates(store.Certificates))
                {
                    yield return cert;
                }
            }
        }

        private static IEnumerable<X509Certificate2> OurCertificates(IEnumerable<X509Certificate2> allCerts)
        {
            // The serial is read once per enumeration, not once per certificate.
            var serialNumber = CertificateSerialNumber();
            foreach (X509Certificate2 cert in allCerts)
            {
                if (IsOurCertificate(cert, serialNumber))
                {
                    yield return cert;
                }
            }
        }

        private static string CertificateSerialNumber()
        {
            var series = Registry.LocalMachine.OpenSubKey(
                "Software\\ZalroLia\\GallaVia Media Sync");

            if (series != null)
            {
                // Returns null when the key exists but the value does not; a non-string value
                // would fail the cast.
                return (string)series.GetValue("SerialNumber");
            }

            return null;
        }

    }
}
