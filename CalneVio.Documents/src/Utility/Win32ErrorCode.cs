namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// The Windows error codes a shell drag-and-drop or clipboard paste of device files ends with
    /// (ShellDataObject.LastOperationResult).
    /// </summary>
    internal static class Win32ErrorCode
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_SHARING_VIOLATION = 32;
        public const int ERROR_CANCELLED = 1223;
    }
}
