namespace Torrora.Application.Utilities.Constants
{
    using Torrora.Common.Utilities.Attributes;

    /// <summary>
    /// Constants for com errors.
    /// </summary>
    [CoverageExclude]
    public static class ConstantComErrors
    {
        /* Successful results */
        /// <summary>The S_ OK.</summary>
        public const int S_OK = 0;

        /// <summary>The file not found.</summary>
        public const int FileNotFound = unchecked((int)0x80004005);

        /// <summary>The cannot enable mass storage.</summary>
        public const int CannotEnableMassStorage = unchecked((int)0x80041000);

        /// <summary>The cannot enable internal media card before external.</summary>
        public const int CannotEnableInternalMediaCardBeforeExternal = unchecked((int)0x80040201);

        /// <summary>The connection problem.</summary>
        public const int ConnectionProblem = unchecked((int)0x80040209);

        /// <summary>The device is in mtp mode.</summary>
        public const int DeviceIsInMtpMode = unchecked((int)0x80040213);

        /// <summary>The device is mtp state.</summary>
        public const int DeviceHasMtpActive = unchecked((int)0x80040604);

        /// <summary>The device not supported.</summary>
        public const int DeviceNotSupported = unchecked((int)0x80040203);

        /// <summary>The link aborted.</summary>
        public const int LinkAborted = unchecked((int)0x8004020A);

        /// <summary>The media card support disabled.</summary>
        public const int MediaCardSupportDisabled = unchecked((int)0x80040600);

        /// <summary>The missing or disabled media card.</summary>
        public const int MissingOrDisabledMediaCard = unchecked((int)0x80040400);

        /// <summary>The protocol problem.</summary>
        public const int ProtocolProblem = unchecked((int)0x80040204);

        /// <summary>
        /// The usb file not found.
        /// This error occurs When things like a Device's Main Window is closed and USB events still occur.
        /// </summary>
        public const int UsbFileNotFound = unchecked((int)0x80040800);

        /// <summary>Attempting to enable mass storage during Mass Storage Device state is not supported.</summary>
        public const int MassStorageDisabled = unchecked((int)0x80040601);

        /// <summary>The device is not operational.</summary>
        public const int DeviceNotOperational = unchecked((int)0x80040214);

        /// <summary>The application not found.</summary>
        public const int ApplicationNotFound = unchecked((int)0x80004005);

        /// <summary>The interface not registered.</summary>
        public const int InterfaceNotRegistered = unchecked((int)0x80040155);
    }
}
