/*
 * Creates a self-signed certificate in the local machine "MY" store, backed by an RSA key pair
 * kept in a named machine-wide key container, and returns the new certificate's serial number. The
 * key is made first: the container is opened or created through CryptAcquireContextW, a key is
 * generated into it, and both handles are released, leaving the key stored under the container
 * name. Then the subject string is encoded, the certificate is created against that same container
 * and provider, added to the store, and decoded into an X509Certificate2 to read its serial. Each
 * native step records its name in lastApiCalled, so a failure surfaces as an
 * InvalidOperationException naming that step.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CalneVio.HttpServerSetup
{
    internal class CertificateFactory
    {
        /// <summary>
        /// Passes a null name, which CreateSelfSignCertificate turns into an empty subject string.
        /// </summary>
        public static string CreateSelfSignedCertExpiringInDays(int days, string container)
        {
            return CreateSelfSignedCertExpiringInDays(days, null, container);
        }

        public static string CreateSelfSignedCertExpiringInDays(int days, string name, string container)
        {
            // Rejected before any native work, so zero or negative days touch no container or
            // store; this exception is not wrapped.
            if (days < 1)
                throw new ArgumentOutOfRangeException("days", days, "expiry must be in the future");

            // Validity starts 30 days before now and ends the given number of days after now; for
            // days = 365 the window spans 395 days.
            return CreateSelfSignCertificate(name, container, DateTime.Now.AddDays(-30), DateTime.Now.AddDays(days));
        }

        public static string CreateSelfSignCertificate(string x500, string container, DateTime startTime, DateTime endTime)
        {
            // Null is replaced so the string can still be pinned and passed to CertStrToNameW.
            if (x500 == null)
                x500 = string.Empty;

            String containerName = container;
            String lastApiCalled = "";
            // Handles stay IntPtr.Zero until acquired, which lets the finally block release only
            // what was actually obtained.
            IntPtr provider = IntPtr.Zero;
            IntPtr publicKey = IntPtr.Zero;
            try
            {
                // Create a crpyto context
                lastApiCalled = "CryptAcquireContext";
                // TryOpenMachineProvider uses a CRYPT_MACHINE_KEYSET flag, so the key pair would not
                // be deleted with the current user's profile.
                 if (!TryOpenMachineProvider(containerName, out lastApiCalled, out provider) &&
                     !TryCreateMachineProvider(containerName, out lastApiCalled, out provider))
                 {
                     // When both opening and creating the container return false, the last Win32
                     // error is converted and thrown, and the catch below wraps it with the
                     // variant name those helpers wrote into lastApiCalled.
                     int error = Marshal.GetHRForLastWin32Error();
                     Marshal.ThrowExceptionForHR(error);
                 }

                //// Create a public/private keypair in the container
                lastApiCalled = "CryptGenKey";
                // AT_KEYEXCHANGE, 2048 bit key, not exportable
                Check(NativeMethods.CryptGenKey(provider, 1, 0x08000000, out publicKey));
            }
            catch (Exception e)
            {
                // Wraps every failure in this block, including the HRESULT exceptions raised by
                // Check, so the message names the step that failed.
                throw new InvalidOperationException(lastApiCalled + " failed", e);
            }
            finally
            {
                // Both handles are released straight after key generation; the key pair itself
                // stays in the container and is found again by name when the certificate is
                // created below.
                if (publicKey != IntPtr.Zero)
                    NativeMethods.CryptDestroyKey(publicKey);

                if (provider != IntPtr.Zero)
                    NativeMethods.CryptReleaseContext(provider, 0);
            }

            // A second set of resources, again tracked by zero or unallocated values so the
            // finally block frees only what exists.
            GCHandle subjectHandle = new GCHandle();
            IntPtr certContext = IntPtr.Zero;
            IntPtr storeHandle = IntPtr.Zero;
            IntPtr storeContext = IntPtr.Zero;
            IntPtr stringOid = IntPtr.Zero;

            // Marks the following try for constrained execution, so the cleanup in its finally is
            // prepared before the native calls run.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                IntPtr error;
                // Starts at zero; the first CertStrToNameW call, given a null buffer, writes the
                // required byte count here.
                int pcbEncoded = 0;

                // Convert the subject or X500 name into a byte string
                // (X509_ASN_ENCODING, CERT_X500_NAME_STR)
                subjectHandle = GCHandle.Alloc(x500, GCHandleType.Pinned);
                lastApiCalled = "CertStrToNameW";
                if (!NativeMethods.CertStrToNameW(1, subjectHandle.AddrOfPinnedObject(), 3, IntPtr.Zero, null, ref pcbEncoded, out error))
                {
                    // On a parse failure the native error pointer is read as a Unicode string and
                    // used as the exception message.
                    String errormsg = Marshal.PtrToStringUni(error);
                    throw new ArgumentException(errormsg);
                }

                // Second call of the size-then-fill pattern: the buffer is exactly the size
                // reported by the first call.
                Byte[] encodedName = new Byte[pcbEncoded];
                lastApiCalled = "CertStrToNameW[2]";
                if (!NativeMethods.CertStrToNameW(1, subjectHandle.AddrOfPinnedObject(), 3, IntPtr.Zero, encodedName, ref pcbEncoded, out error))
                {
                    String errormsg = Marshal.PtrToStringUni(error);
                    throw new ArgumentException(errormsg);
                }

                // The string handle is freed before the encoded bytes are pinned in its place,
                // because the blob holds a raw pointer that must stay valid until the certificate
                // is created; the finally block frees only whichever handle is current.
                subjectHandle.Free();
                subjectHandle = GCHandle.Alloc(encodedName, GCHandleType.Pinned);
                NativeMethods.CryptoApiBlob subjectDn = new NativeMethods.CryptoApiBlob(encodedName.Length, subjectHandle.AddrOfPinnedObject());

                // Define the CRYPT_KEY_PROV_INFO structure
                NativeMethods.CryptKeyProviderInformation cryptInfo = new NativeMethods.CryptKeyProviderInformation();
                cryptInfo.ContainerName = containerName;
                // Provider name, type 12 and flag 32 match those used by TryOpenProviderInternal,
                // so the certificate is bound to the key generated above in the same machine
                // container.
                cryptInfo.ProviderName = "Microsoft RSA SChannel Cryptographic Provider";
                cryptInfo.ProviderType = 12; // PROV_RSA_SCHANNEL
                cryptInfo.Flags = 32; // CRYPT_MACHINE_KEYSET
                cryptInfo.ProviderParameterCount = 0;
                cryptInfo.ProviderParameters = IntPtr.Zero;
                cryptInfo.KeySpec = 1; // AT_KEYEXCHANGE


                // Convert the expiration date
                NativeMethods.SystemTime systemStartTime = ToSystemTime(startTime);
                // Both bounds go through ToSystemTime, which yields UTC calendar fields.
                NativeMethods.SystemTime systemEndTime = ToSystemTime(endTime);


                // Create the self signing certificate
                lastApiCalled = "CertCreateSelfSignCertificate";
                // With no provider handle passed, the key is located through cryptInfo, which
                // names the container whose key signs the certificate.
                certContext = NativeMethods.CertCreateSelfSignCertificate(IntPtr.Zero, ref subjectDn, 0, ref cryptInfo, IntPtr.Zero, ref systemStartTime, ref systemEndTime, IntPtr.Zero);
                Check(certContext != IntPtr.Zero);

                // Open a handle to the "MY" certificate store
                subjectHandle.Free();
                lastApiCalled = "CertOpenStore";
                // The store name is pinned like the subject and passed as a raw pointer to the
                // "System" store provider.
                subjectHandle = GCHandle.Alloc("MY", GCHandleType.Pinned);
                // CERT_SYSTEM_STORE_LOCAL_MACHINE
                storeHandle = NativeMethods.CertOpenStore("System", 0, IntPtr.Zero, 0x20000, subjectHandle.AddrOfPinnedObject());
                Check(storeHandle != IntPtr.Zero);

                //// Add the certificate to the store (CERT_STORE_ADD_REPLACE_EXISTING)
                lastApiCalled = "CertAddCertificateContextToStore";
                // The out context is a separate reference to the certificate as stored, so it is
                // freed in addition to certContext.
                Check(NativeMethods.CertAddCertificateContextToStore(storeHandle, certContext, 3, out storeContext));

                // We want to return the serial number of the certificate.  Convert the native object
                // into the framework version.  Then get the serial number from that.
                lastApiCalled = "Marshal context to X509Certificate2 object to retrieve the serial number";
                // Reads the native certificate context to reach its encoded bytes, which are
                // copied into a managed array of length cbCertEncoded.
                var certContextObject = (NativeMethods.CertContext)Marshal.PtrToStructure(certContext, typeof(NativeMethods.CertContext));
                Byte[] certificateBuffer = new Byte[certContextObject.cbCertEncoded];
                Marshal.Copy(certContextObject.pbCertEncoded, certificateBuffer, 0, (int)certContextObject.cbCertEncoded);
                // The managed certificate parses the encoded bytes and exposes SerialNumber as a
                // hexadecimal string.
                var certServiceObj = new X509Certificate2(certificateBuffer);
                lastApiCalled = "end";
                // Returning inside the try still runs the finally, so every native handle is
                // released after the serial has been read.
                return certServiceObj.SerialNumber;

            }
            catch (Exception e)
            {
                // Also wraps the ArgumentException from name encoding, which becomes the inner
                // exception.
                throw new InvalidOperationException(lastApiCalled + " failed", e);
            }
            finally
            {
                if (stringOid != IntPtr.Zero)
                    Marshal.ZeroFreeCoTaskMemUnicode(stringOid);

                if (subjectHandle.IsAllocated)
                    subjectHandle.Free();

                if (certContext != IntPtr.Zero)
                    NativeMethods.CertFreeCertificateContext(certContext);

                if (storeContext != IntPtr.Zero)
                    NativeMethods.CertFreeCertificateContext(storeContext);

                if (storeHandle != IntPtr.Zero)
                    NativeMethods.CertCloseStore(storeHandle, 0);
            }
        }

        #region NativeMethodsInterop
        private static bool TryOpenProvider(string container, out string lastApiCalled, out IntPtr provider)
        {
            lastApiCalled = "CryptAcquireContext";
            return TryOpenProviderInternal(container, false, false /*machineWide*/, out provider);
        }

        private static bool TryCreateProvider(string container, out string lastApiCalled, out IntPtr provider)
        {
            lastApiCalled = "CryptAcquireContext[new]";
            return TryOpenProviderInternal(container, true, false /*machineWide*/, out provider);
        }

        private static bool TryOpenMachineProvider(string container, out string lastApiCalled, out IntPtr provider)
        {
            lastApiCalled = "CryptAcquireContext[machine]";
            return TryOpenProviderInternal(container, false /*create*/, true /*machineWide*/, out provider);
        }

        private static bool TryCreateMachineProvider(string container, out string lastApiCalled, out IntPtr provider)
        {
            lastApiCalled = "CryptAcquireContext[new,machine]";
            return TryOpenProviderInternal(container, true /*create*/, true /*machineWide*/, out provider);
        }

        /// <summary>
        /// Opens, or with create makes, the named container in the SChannel RSA provider; returns
        /// false instead of throwing for the errors callers treat as a reason to try the next
        /// variant.
        /// </summary>
        private static bool TryOpenProviderInternal(string containerName, bool create, bool machineWide, out IntPtr provider)
        {
            ushort flags = 0;
            // Flags combine: create together with machineWide gives 8 | 32 = 40.
            if (create)
                flags |= 8; // CRYPT_NEWKEYSET
            if (machineWide)
                flags |= 32; // CRYPT_MACHINE_KEYSET
            if (!NativeMethods.CryptAcquireContextW(out provider, containerName, "Microsoft RSA SChannel Cryptographic Provider", 12, flags))
            {
                int error = Marshal.GetHRForLastWin32Error();
                // The container does not exist, so the caller can fall back to creating it.
                if (error == -2146893802) // NTE_BAD_KEYSET
                    return false;
                // Tolerated only when not creating; when creating, this error falls through to the
                // throw below.
                if (!create && error == -2146893809) // NTE_EXISTS
                    return false;
                // Any other error is thrown as the exception that matches its HRESULT.
                Marshal.ThrowExceptionForHR(error);
            }

            return true;
        }

        /// <summary>
        /// ToFileTime treats the value as local time and produces a UTC file time, which
        /// FileTimeToSystemTime splits into the calendar fields the certificate API takes; Check
        /// throws if that conversion fails.
        /// </summary>
        private static NativeMethods.SystemTime ToSystemTime(DateTime dateTime)
        {
            // System.Runtime.InteropServices.ComTypes.FILETIME is similiar to System.Runtime.InteropServices.FILETIME
            // CertAPI expects FILETIME format witch is special then DateTime format or any other
            // To convert UTC value to FILETIME use DateTime.ToFileTimeUtc() or ToFileTime() witch gets local times

            long fileTime = dateTime.ToFileTime();
            NativeMethods.SystemTime systemTime;
            Check(NativeMethods.FileTimeToSystemTime(ref fileTime, out systemTime));
            return systemTime;
        }


        /// <summary>
        /// Turns a false native result into the managed exception for the thread's last Win32
        /// error.
        /// </summary>
        private static void Check(bool nativeCallSucceeded)
        {
            if (!nativeCallSucceeded)
            {
                int error = Marshal.GetHRForLastWin32Error();
                Marshal.ThrowExceptionForHR(error);
            }
        }
        #endregion
    }
}
