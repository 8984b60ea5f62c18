/*
 * Manages authentication certificates in a named per-user X509 store. Lookup and bulk removal find
 * certificates by subject names built from a device pin, and adding simply stores the given
 * certificate. Each method opens and closes the store itself, so no store state is kept between
 * calls. Removal also deletes any persisted RSA key container before dropping the certificates, so
 * the keys do not outlive them.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CalneVio.Services.Device;

namespace CalneVio.Services.QNXDevice {
 public partial class CertificateStore {
 /// <summary>
 /// Name of the CurrentUser store that every method here opens.
 /// </summary>
 public static readonly string AuthenticationCertificateStoreLocation = "RIMBBLink";

 public static X509Certificate2 GetAuthenticationCertificate( uint pin ) {
  X509Certificate2Collection certificates;
  X509Certificate2 match = null;
  X509Store store = new X509Store( AuthenticationCertificateStoreLocation, StoreLocation.CurrentUser );

  store.Open( OpenFlags.ReadOnly );
  // FindBySubjectName matches any subject containing the string, and validOnly is false, so
  // expired or untrusted certificates are returned too.
  certificates = store.Certificates.Find( X509FindType.FindBySubjectName, GetAuthenticationCertificateSubjectName( pin ), false );
  if( certificates != null && certificates.Count > 0 ) {
   // With several matches only the first is returned; with none the result stays null.
   match = certificates[ 0 ];
  }
  store.Close();

  return match;
 }

 public static void AddAuthenticationCertificate( uint pin, X509Certificate2 certificate ) {
  X509Store store = new X509Store( AuthenticationCertificateStoreLocation, StoreLocation.CurrentUser );

  store.Open( OpenFlags.ReadWrite );
  store.Add( certificate );
  store.Close();
 }

 public static void RemoveAuthenticationCertificates( uint pin ) {
  X509Certificate2Collection certificates = null;
  X509Store store = null;

  try {
   store = new X509Store( AuthenticationCertificateStoreLocation, StoreLocation.CurrentUser );
   store.Open( OpenFlags.ReadWrite );
   // The prefix search gathers every certificate issued for this pin, not just one exact subject.
   certificates = store.Certificates.Find( X509FindType.FindBySubjectName, GetAuthenticationCertificateSubjectNamePrefix( pin ), false );
   if( certificates != null && certificates.Count > 0 ) {
    foreach( X509Certificate2 certificate in certificates ) {
     RSACryptoServiceProvider rsaPrivateKey = ( RSACryptoServiceProvider )certificate.PrivateKey;
     // Setting PersistKeyInCsp to false before Clear removes the key container from the CSP, so
     // the private key is not left behind.
     if( rsaPrivateKey != null && rsaPrivateKey.PersistKeyInCsp == true ) {
      rsaPrivateKey.PersistKeyInCsp = false;
      rsaPrivateKey.Clear();
     }
    }
    store.RemoveRange( certificates );
    certificates.Clear();
   }
   store.Close();
  } catch( Exception e ) {
   LogService.Logger.ErrorFormat( "[Torrora::Desktop::Services::QNXDevice::CertificateStore::RemoveAuthenticationCertificates:{0:X}] Failed to clean up authentication certificates. Exeption: {1}", pin, e.ToString() );
  }
 }
 }
}
