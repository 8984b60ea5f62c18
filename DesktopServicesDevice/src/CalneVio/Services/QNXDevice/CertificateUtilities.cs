/*
 * Builds an X509 certificate with an attached RSA private key from PEM text. GetBytesFromPEM
 * base64-decodes the body between matching BEGIN and END markers. DecodeRSAPrivateKey parses the
 * decoded PKCS#1 DER RSAPrivateKey into a named, persisted CSP key container. CreateCertificate
 * chains both steps, decoding the certificate PEM and then the key PEM. Malformed input mostly
 * yields null rather than an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CalneVio.Services.QNXDevice {
 public class CertificateUtilities {
 public static readonly string PemTypeRsaPrivateKey = "RSA PRIVATE KEY";
 public static readonly string PemTypeCertificate = "CERTIFICATE";

 /// <summary>
 /// Example: for CERTIFICATE the header is 27 characters long, so a header at 0 and a footer at 100
 /// give begin 27 and a body length of 73.
 /// </summary>
 public static Byte[] GetBytesFromPEM( string pemString, string pemType ) {
  int begin, end;
  string header = String.Format( "-----BEGIN {0}-----", pemType );
  string footer = String.Format( "-----END {0}-----", pemType );

  begin = pemString.IndexOf( header, StringComparison.Ordinal );
  if( begin < 0 ) {
   return null;
  }
  begin += header.Length;
  // A missing footer makes IndexOf return -1, which makes end negative and the method return null.
  end = pemString.IndexOf( footer, begin, StringComparison.Ordinal ) - begin;

  if( begin >= 0 && end >= 0 ) {
   // Convert.FromBase64String skips the line breaks inside the PEM body.
   return Convert.FromBase64String( pemString.Substring( begin, end ) );
  }

  return null;
 }

 public static RSACryptoServiceProvider DecodeRSAPrivateKey( byte[] privateKey, string containerName ) {
  byte[] MODULUS, E, D, P, Q, DP, DQ, IQ;
  int length;

  BinaryReader binr = new BinaryReader( new MemoryStream( privateKey ) );

  try {
   // The little-endian read sees DER bytes 30 81 or 30 82, a SEQUENCE with one or two length
   // bytes, and skips those length bytes.
   ushort tmpUInt16 = binr.ReadUInt16();
   if( tmpUInt16 == 0x8130 ) {
    binr.ReadByte();
   } else if( tmpUInt16 == 0x8230 ) {
    binr.ReadInt16();
   } else {
    return null;
   }

   // Bytes 02 01 are an INTEGER of length one holding the version, which must be zero.
   tmpUInt16 = binr.ReadUInt16();	// version
   if( tmpUInt16 != 0x0102 ) {
    return null;
   }

   byte bt = binr.ReadByte();
   if( bt != 0x00 ) {
    return null;
   }

   // The eight integers follow in RSAPrivateKey order, each read as a length and then that many
   // bytes.
   length = ModuleFunctions.GetIntegerSize( binr );
   MODULUS = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   E = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   D = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   P = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   Q = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   DP = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   DQ = binr.ReadBytes( length );

   length = ModuleFunctions.GetIntegerSize( binr );
   IQ = binr.ReadBytes( length );

   // The container name lets the key be stored and later found by name, and PersistKeyInCsp keeps
   // it after this object is released.
   CspParameters cspParameters = new CspParameters();
   cspParameters.KeyContainerName = containerName;

   RSACryptoServiceProvider RSA = new RSACryptoServiceProvider( cspParameters );
   RSAParameters parms = new RSAParameters();

   parms.Modulus = MODULUS;
   parms.Exponent = E;
   parms.D = D;
   parms.P = P;
   parms.Q = Q;
   parms.DP = DP;
   parms.DQ = DQ;
   parms.InverseQ = IQ;

   RSA.ImportParameters( parms );
   RSA.PersistKeyInCsp = true;

   return RSA;
  } catch( Exception ) {
   return null;
  } finally {
   binr.Close();
  }
 }

 public static X509Certificate2 CreateCertificate( string pemSignedCert, string pemPrivateKey, string privateKeyContainerName ) {
  X509Certificate2 certificate = new X509Certificate2( GetBytesFromPEM( pemSignedCert, PemTypeCertificate ) );
  certificate.PrivateKey = DecodeRSAPrivateKey( GetBytesFromPEM( pemPrivateKey, PemTypeRsaPrivateKey ), privateKeyContainerName );

  return certificate;
 }
 }
}
