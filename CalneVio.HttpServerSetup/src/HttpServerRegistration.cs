/*
 * Registers and removes HTTP Server API configuration records through native calls: URL
 * reservations whose ACL names the built-in users group, and SSL certificate bindings on an IP
 * address and port. Each public method builds a key and parameter structure, wraps them in a
 * configuration set, and passes it with a set or delete callback to ApplyHttpChange.
 * ApplyHttpChange opens a configuration session, runs the callback and closes the session.
 * ThrowIfError then turns a nonzero result into an exception named after the last native call. A
 * delete that finds no record raises FileNotFoundException, which callers catch and ignore or
 * answer with cleanup and a retry.
 */
namespace CalneVio.HttpServerSetup
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    ///   Uses the HTTP Server API to register HTTP URL ACL and bind certificate to port.
    /// </summary>
    internal static class HttpServerRegistration
    {
        /// <summary>
        /// Shape shared by ApplyConfig and DeleteConfig; the out string records which native call
        /// produced the returned code, so the error message and the file-not-found test in
        /// ThrowIfError can name it.
        /// </summary>
        private delegate uint ConfigChangeDelegate(
            NativeMethods.IHttpConfigurationSet configSet,
            out string lastApiCalled);

        /// <summary>
        /// A zero result is treated as success and any other value as an error code.
        /// </summary>
        private static bool IsError(uint result)
        {
            return 0 != result;
        }

        private static bool IsSuccess(uint result)
        {
            return 0 == result;
        }

        public static void BindCertificate(HttpAddress address, byte[] certHash)
        {
            int port = address.Port;
            // The host text must parse as an IP address, because the SSL key is a serialized
            // socket address rather than a URL.
            IPAddress hostId = IPAddress.Parse(address.SslRegisterHostId);
            if (null == hostId)
            {
                throw new ArgumentOutOfRangeException("address");
            }

            IPEndPoint endpoint = new IPEndPoint(hostId, port);
            SocketAddress socketAddress = endpoint.Serialize();
            // The serialized SocketAddress is copied byte by byte into a pinned array, because
            // HttpSslKey carries only a pointer that must stay valid while the structure is
            // marshalled and passed to native code.
            byte[] nativeSocketAddress = new byte[socketAddress.Size];
            GCHandle nativeSocketAddressHandle = GCHandle.Alloc(nativeSocketAddress, GCHandleType.Pinned);

            for (int index = 0; index < socketAddress.Size; index++)
            {
                nativeSocketAddress[index] = socketAddress[index];
            }

            NativeMethods.HttpSslKey key = default(NativeMethods.HttpSslKey);
            key.IpPort = nativeSocketAddressHandle.AddrOfPinnedObject();

            GCHandle certHashHandle = GCHandle.Alloc(certHash, GCHandleType.Pinned);
            NativeMethods.HttpSslParam param = default(NativeMethods.HttpSslParam);
            // A fresh GUID is generated on every call, so each binding gets a new application id.
            param.AppId = Guid.NewGuid();
            param.DefaultCertCheckMode = 0x00010000;
            param.DefaultFlags = 0;
            param.DefaultRevocationFreshnessTime = 0;
            param.DefaultRevocationUrlRetrievalTimeout = 0;
            // StoreName.My.ToString() yields the text "My", the store name handed to the native
            // call.
            param.CertStoreName = StoreName.My.ToString();
            param.Hash = certHashHandle.AddrOfPinnedObject();
            // The hash length comes from the array itself, so a hash of any size is passed through
            // unchanged.
            param.HashLength = certHash.Length;

            NativeMethods.HttpSslSet configSet = new NativeMethods.HttpSslSet() { Param = param, Key = key };

            try
            {
                ApplyHttpChange(configSet, ApplyConfig);
            }
            finally
            {
                // Both pinned handles are released only after the native call has returned,
                // whether or not it threw.
                certHashHandle.Free();
                nativeSocketAddressHandle.Free();
            }
        }

        private static string GetAllUsersSecurityDescriptor()
        {
            // Builds an SDDL string with a single allow entry granting GX to the BU alias, the
            // built-in users group.
            return string.Format(CultureInfo.InvariantCulture, "D:(A;;GX;;;{0})", "BU");
        }

        public static void BindUserAccess(HttpAddress address)
        {
            NativeMethods.HttpAclKey key = default(NativeMethods.HttpAclKey);
            key.UrlPrefix = address.ToUriString();

            NativeMethods.HttpAclParam param = default(NativeMethods.HttpAclParam);
            param.SecurityDescriptor = GetAllUsersSecurityDescriptor();

            NativeMethods.HttpAclSet configSet = new NativeMethods.HttpAclSet { Key = key, Param = param };

            // The retry runs outside the catch block, so an exception from the second attempt is
            // not caught here.
            bool tryRemoveFirst = false;
            try
            {
                ApplyHttpChange(configSet, ApplyConfig);
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                // Only a FileNotFoundException built by ThrowIfError carries an inner
                // Win32Exception; one without it is rethrown unchanged.
                if (null == fileNotFoundException.InnerException)
                {
                    throw;
                }

                // This can happen when setting fails with 183, the delete inside ApplyConfig
                // reports file-not-found, and ThrowIfError maps that to FileNotFoundException
                // because the last call name starts with HttpDeleteServiceConfiguration.
                tryRemoveFirst = true;
            }

            if (tryRemoveFirst)
            {
                // Clears every scheme and host variant of the reservation, then tries the set
                // exactly once more.
                RemoveUserAccess(address);
                ApplyHttpChange(configSet, ApplyConfig);
            }
        }

        public static void RemoveUserAccess(HttpAddress address)
        {
            // Two schemes times three hosts gives six delete attempts, covering the strong and
            // weak wildcards as well as the address's own host.
            string[] schemes = { "http", "https" };

            string[] hostIds = { "+", "*", address.HostId };

            foreach (string scheme in schemes)
            {
                foreach (string hostId in hostIds)
                {
                    NativeMethods.HttpAclKey key = default(NativeMethods.HttpAclKey);
                    key.UrlPrefix = address.ToUriStringWithProtocolAndHost(scheme, hostId);

                    NativeMethods.HttpAclParam param = default(NativeMethods.HttpAclParam);
                    param.SecurityDescriptor = GetAllUsersSecurityDescriptor();

                    NativeMethods.HttpAclSet configSet = new NativeMethods.HttpAclSet { Key = key, Param = param };

                    try
                    {
                        ApplyHttpChange(configSet, DeleteConfig);
                    }
                    catch (FileNotFoundException fileNotFoundException)
                    {
                        // A Win32 error other than file-not-found surfaces as Win32Exception and
                        // is not caught, so it stops the remaining deletes.
                        if (null == fileNotFoundException.InnerException)
                        {
                            throw;
                        }

                        // Not an exceptional action, the configuration will not exist if it hasn't been set to begin with.
                    }
                }
            }
        }

        private static void ApplyHttpChange(NativeMethods.IHttpConfigurationSet configSet, ConfigChangeDelegate changeCallback)
        {
            // Opens the session in configuration mode with API version 1.0; if that fails, the
            // callback is skipped and the initialize error is reported under the name
            // HttpInitialize.
            NativeMethods.HttpApiVersion apiVersion = new NativeMethods.HttpApiVersion(1, 0);
            uint result = NativeMethods.HttpInitialize(apiVersion, NativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            string lastApiCalled = "HttpInitialize";

            if (IsSuccess(result))
            {
                try
                {
                    result = changeCallback(configSet, out lastApiCalled);
                }
                finally
                {
                    // The session is terminated even if the callback throws, and before
                    // ThrowIfError runs, so a thrown error never leaves the session open.
                    NativeMethods.HttpTerminate(NativeMethods.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                }
            }

            ThrowIfError(result, lastApiCalled);
        }

        private static void ThrowIfError(uint result, string lastApiCalled)
        {
            if (!IsError(result))
            {
                return;
            }

            // Convert.ToInt32 throws OverflowException for a code above int.MaxValue, before any
            // message is built.
            Win32Exception win32Exception = new Win32Exception(Convert.ToInt32(result));
            string errorMessage = string.Format(
                CultureInfo.InvariantCulture,
                "{0} failed: {1:X} [{2}]",
                lastApiCalled,
                win32Exception.ErrorCode,
                win32Exception.Message);

            // Prefix matching also covers the "[2]" delete label set inside ApplyConfig, not just
            // DeleteConfig.
            if (NativeMethods.ERROR_FILE_NOT_FOUND == result && lastApiCalled.StartsWith("HttpDeleteServiceConfiguration", false, CultureInfo.InvariantCulture))
            {
                // We're assuming this is deleting the configuration, ignoring if it doesn't exist first.
                throw new FileNotFoundException(errorMessage, win32Exception);
            }

            // Any other failure becomes a Win32Exception carrying the original code and the
            // formatted text.
            throw new Win32Exception(Convert.ToInt32(result), errorMessage);
        }

        private static uint DeleteConfig(NativeMethods.IHttpConfigurationSet configSet, out string lastApiCalled)
        {
            NativeMethods.HttpConfigId configId = configSet.GetConfigurationId();
            // The runtime type of the boxed set decides how many bytes are allocated and how the
            // structure is laid out.
            System.Type configSetType = configSet.GetType();

            int newValueSize = Marshal.SizeOf(configSetType);
            IntPtr newValueBytes = Marshal.AllocCoTaskMem(newValueSize);

            try
            {
                // Marshal the defined structure object to unmanaged memory.
                Marshal.StructureToPtr(configSet, newValueBytes, false);

                uint result = NativeMethods.HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    configId,
                    newValueBytes,
                    newValueSize, /* Length of pInputConfigInfo */
                    IntPtr.Zero);
                // Appending the set's ToString text keeps the call name as a prefix, which
                // ThrowIfError relies on.
                lastApiCalled = "HttpDeleteServiceConfiguration" + configSet.ToString();
                return result;
            }
            finally
            {
                Marshal.FreeCoTaskMem(newValueBytes);
            }
        }

        private static uint ApplyConfig(NativeMethods.IHttpConfigurationSet configSet, out string lastApiCalled)
        {
            NativeMethods.HttpConfigId configId = configSet.GetConfigurationId();
            System.Type configSetType = configSet.GetType();

            int newValueSize = Marshal.SizeOf(configSetType);
            IntPtr newValueBytes = Marshal.AllocCoTaskMem(newValueSize);

            try
            {
                // Marshal the defined structure object to unmanaged memory.
                Marshal.StructureToPtr(configSet, newValueBytes, false);

                uint result = NativeMethods.HttpSetServiceConfiguration(
                    IntPtr.Zero,
                    configId,
                    newValueBytes,
                    newValueSize, /* Length of ConfigInformation buffer */
                    IntPtr.Zero);
                lastApiCalled = "HttpSetServiceConfiguration" + configSet.ToString();

                // The same marshalled buffer serves the delete and the second set, so only one
                // allocation is freed in finally.
                if (183 == result)
                {
                    // 183 - ERROR_ALREADY_EXISTS
                    // An attempt to set a configuration record failed as there was an existing record that cannot be overwritten.
                    // Here we delete the existing one and retry applying the change.
                    result = NativeMethods.HttpDeleteServiceConfiguration(
                        IntPtr.Zero,
                        configId,
                        newValueBytes,
                        newValueSize, /* Length of ConfigInformation buffer */
                        IntPtr.Zero);
                    lastApiCalled = "HttpDeleteServiceConfiguration[2]" + configSet.ToString();

                    // If the delete fails, its code is returned under the "[2]" label and the
                    // second set is not attempted.
                    if (IsSuccess(result))
                    {
                        result = NativeMethods.HttpSetServiceConfiguration(
                            IntPtr.Zero,
                            configId,
                            newValueBytes,
                            newValueSize, /* Length of ConfigInformation buffer */
                            IntPtr.Zero);
                        lastApiCalled = "HttpSetServiceConfiguration[3]" + configSet.ToString();
                    }
                }

                // Returns the code of whichever call ran last: the first set, the delete, or the
                // retried set.
                return result;
            }
            finally
            {
                Marshal.FreeCoTaskMem(newValueBytes);
            }
        }
    }
}
