/*
 * Works out the protocol version for a device request and writes it into an HTTP response. The
 * constructor splits the device's comma-separated version list and records the single version the
 * desktop supports. SetHeader then matches the two lists and writes either the agreed version with
 * status 200 or an error code header with status 400.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Torrora.Media.Sync.Listener
{
    internal class ProtocolVersion
    {
        private const string CurrentVersion = "6.0";

        const string ProtocolVerHeader = "x-mediasync-protocolversions";
        const string ErrorHeader = "x-mediasync-error";

        const string ProtocolMismatchError = "40";
        const string FileFormatError = "44";

        private List<string> _deviceVersions;
        private List<string> _desktopVersions = new List<string>();

        /// <summary>
        /// The desktop list holds just CurrentVersion, so MatchProtocol can only agree on that
        /// value.
        /// </summary>
        public ProtocolVersion(string versions)
        {
            _desktopVersions.Add(CurrentVersion);
            _deviceVersions = GetDeviceVersions(versions);
        }

        public void SetHeader(HttpListenerResponse response)
        {
            try
            {
                string version = MatchProtocol();
                if (version != null)
                {
                    response.AddHeader(ProtocolVerHeader, version);
                    response.StatusCode = 200;
                }
                else
                {
                    response.AddHeader(ErrorHeader, ProtocolMismatchError);
                    response.StatusCode = 400;

                }
            }
            catch(FormatException)
            {
                response.AddHeader(ErrorHeader, FileFormatError);
                response.StatusCode = 400;

            }
        }

        /// <summary>
        /// A null input gives an empty list, and blank entries are dropped after trimming. For
        /// example, " 5.0 ,, 6.0" gives ["5.0", "6.0"].
        /// </summary>
        private List<string> GetDeviceVersions(string versions)
        {
            List<string> deviceVersions = new List<string>();

            if (versions != null)
            {
                string[] versionStrings = versions.Split(',');
                foreach (string versionString in versionStrings)
                {
                    string trimmedString = versionString.Trim();
                    if (!String.IsNullOrEmpty(trimmedString))
                    {
                        deviceVersions.Add(trimmedString);
                    }
                }
            }

            return deviceVersions;
        }

        /// <summary>
        /// Returns the first device version, in the device's order, that the desktop also lists.
        /// For ["5.0", "6.0"] that is "6.0". When nothing matches, or the device list is empty, it
        /// falls back to the desktop's first version.
        /// </summary>
        private string MatchProtocol()
        {
            foreach (string ver in _deviceVersions)
            {
                if (_desktopVersions.Contains(ver))
                    return ver;

            }
            return _desktopVersions[0];
        }
    }
}
