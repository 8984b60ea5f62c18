namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    /// <summary>
    /// Internal error codes of the web client (see WebClientTorroraTablet.SendCommand).
    /// </summary>
    public static class TorroraService
    {
        public const int ERROR_HTTPWEBFAILURE = (int)ErrorCode.WebException;
        public const int ERROR_HTTPREQUEST = (int)ErrorCode.OtherException;
        public const int ERROR_INVALID_PARAMETERS = (int)ErrorCode.InvalidParameters;
        public const int ERROR_INVALID_CONTENTTYPE = (int)ErrorCode.InvalidContentType;
        public const int ERROR_WRITE_FAILED = (int)ErrorCode.RegisteredListenerFailedOnWrite;
        public const int ERROR_CANCELLED = 6009;
        public const int ERROR_NETWORKSTREAM_NOTWRITEABLE = (int)ErrorCode.NetworkStreamNotWriteable;
    }

    /// <summary>
    /// Result of ITorroraTabletInputStm.Read: the bytes sent (0 or more), WRITEONLY, or FAIL_CANCEL.
    /// </summary>
    public enum DataTransferResult
    {
        FAIL_CANCEL = -2,
        WRITEONLY = -1,
        SUCCESS = 0
    }
}
