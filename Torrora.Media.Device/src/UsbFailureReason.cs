namespace Torrora.Media.Device
{

    /// <summary>
    /// Each reason maps to a user message in UsbFailureMessages; None means no failure.
    /// </summary>
    public enum UsbFailureReason
    {
        None,
        CannotEnableMassStorage,
        UsbFileNotFound,
        MassStorageDisabled,
        MediaCardSupportDisabled,
        MissingOrDisabledMediaCard,
        ConnectionError,
        ConnectFailed,
        NoDrivesFound,
        LinkAborted,
        MtpNotCancelled,
        MediaCardFull,
        MtpConnectFailed,
        DeviceNotSupported,
        NoDrivesCouldBeInitialized,
        MediaEncrypted,
        // Name the media sync engine (Torrora.Media.Sync) uses.
        InaccessibleEncryptedDrive = MediaEncrypted,
        // Names the media feature module (CalneVio.Media) uses.
        DeviceIsEncrypted = MediaEncrypted, EncryptedSystemFiles = MediaEncrypted
    }
}
