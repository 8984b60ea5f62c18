/*
 * Decides whether a remote device may connect by checking its hex PIN and Base64 device token.
 * AuthenticateClient first rejects malformed input, then requires the PIN to be one of the
 * configured Wi-Fi enabled PINs. It then reads the expected token from a per-PIN file through
 * GetExpectedRemoteDeviceToken and compares the decoded bytes. Every failure logs a reason and
 * returns false, and only an exact byte match returns true. Reads of the token file are serialized
 * by a lock held by the instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Media.Sync.MobileMediaSync;
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Wms.Sync
{
    /// <summary>
    /// Checks whether the supplied pin is the good one or not
    /// </summary>
    public class DeviceAuthenticator
    {
        /// <summary>
        /// A device token must decode to exactly this many bytes; 40 bytes encode as 56 Base64
        /// characters.
        /// </summary>
        private const int DeviceTokenByteLength = 40;
        private readonly IMobileMediaSyncDisconnectedConfigurationManager _configurationManager;
        /// <summary>
        /// Held while reading a token file so that concurrent authentications on this instance
        /// never read at the same time.
        /// </summary>
        private readonly Object _deviceTokenAccessLock = new Object();

        public DeviceAuthenticator(IMobileMediaSyncDisconnectedConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
        }

        /// <summary>
        /// Runs the checks cheapest first, so the configuration and the file system are touched
        /// only for well-formed input.
        /// </summary>
        public bool AuthenticateClient(string pin, string deviceToken)
        {
            #region Basic argument validation
            if (deviceToken == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: No device Token");
                return false;
            }

            // A quick length pre-check before decoding; any string under 40 characters is
            // rejected, and the exact size is enforced after decoding.
            if (DeviceTokenByteLength > deviceToken.Length)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Badly formatted Token");
                return false;
            }

            byte[] deviceTokenBytes;
            try
            {
                deviceTokenBytes = Convert.FromBase64String(deviceToken);
            }
            catch (FormatException e)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Device token is not valid Base64");
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                return false;
            }
            if (deviceTokenBytes == null || deviceTokenBytes.Length != DeviceTokenByteLength)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Device token is not the right length");
                return false;
            }

            if (String.IsNullOrEmpty(pin))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: PIN is required");
                return false;
            }

            // pin is a Hex string, needs to made into a number for comparision with what
            // is stored in the Configuration file
            uint pinNumber;
            // HexNumber accepts digits only, with no "0x" prefix, and fails on values above
            // FFFFFFFF; for example "1A2B" parses to 6699.
            if (!uint.TryParse(pin, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pinNumber))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Badly formatted PIN");
                return false;
            }
            #endregion

            IEnumerable<uint> configPins = _configurationManager.GetWifiEnabledDevicePins();
            // The PIN must be listed in the configuration before any token file is looked up for
            // it.
            if (!configPins.Contains(pinNumber))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Unknown PIN: " + pinNumber.ToString("X"));
                return false;
            }

            string expectedRemoteDeviceToken;
            expectedRemoteDeviceToken = GetExpectedRemoteDeviceToken(pinNumber);

            // Covers an unreadable file (empty string) and an empty file, where ReadLine returns
            // null.
            if (string.IsNullOrEmpty(expectedRemoteDeviceToken))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: No device token given in device configuration for " + pinNumber.ToString("X"));
                return false;
            }
            byte[] expectedBytes;
            try
            {
                expectedBytes = Convert.FromBase64String(expectedRemoteDeviceToken);
            }
            catch (FormatException e)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Token in device configuration was not valid for " + pinNumber.ToString("X"));
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                return false;
            }
            // Compares decoded bytes rather than strings, so a match depends on the token's
            // content and not on its text.
            if (!CompareUtils.ByteArraysAreEqual(expectedBytes, deviceTokenBytes))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MediaServer.InvalidRequest, "Auth: Token did not match expected value");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first line of the PIN's token file, or an empty string if reading throws an
        /// IOException.
        /// </summary>
        internal string GetExpectedRemoteDeviceToken(uint pin)
        {
            var libraryId = DesktopUniversalLibraryId();
            IFilePath tokenFile = DesktopFileForDeviceToken(pin, libraryId);

            string remoteDevicePreSharedSecret;
            lock(_deviceTokenAccessLock)
            {
                try
                {
                    using (var stream = new StreamReader(tokenFile.OpenRead()))
                    {
                        remoteDevicePreSharedSecret = stream.ReadLine();
                    }
                }
                catch (IOException e)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "Could not read desktop token file.");
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                    remoteDevicePreSharedSecret = string.Empty;
                }
            }

            return remoteDevicePreSharedSecret;
        }

        /// <summary>
        /// Always library id 0, so each PIN maps to a single token file.
        /// </summary>
        private IntegerLibraryId DesktopUniversalLibraryId()
        {
            return new Media.IntegerLibraryId(0L);
        }

        /// <summary>
        /// Builds the token file path as a folder named by the PIN in uppercase hex (6699 gives
        /// "1A2B") under the per-device application data folder. Inside that folder, the file is
        /// named from the library id with a "psk" extension.
        /// </summary>
        private IFilePath DesktopFileForDeviceToken(uint pin, IntegerLibraryId libraryId)
        {
            string pinFolderString = pin.ToString("X");
            var perDeviceFolder = MediaSyncConstantFolders.PerDeviceApplicationData.Combine(pinFolderString);
            // Creates the folder if it is missing, so a lookup for a listed PIN leaves a folder
            // behind even when no token file exists.
            perDeviceFolder.EnsureExists();
            var file = perDeviceFolder.ChildFileWithExtension(libraryId.ToFileNameString(),
                                                              "psk");
            return file;
        }
    }
}
