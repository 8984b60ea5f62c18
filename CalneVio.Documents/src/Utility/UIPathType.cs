namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// Provides a public enum of all the different types used for file system paths.
    /// </summary>
    public enum UIPathType
    {
        /// <summary>
        /// An enum to represent an external drive path type.
        /// </summary>
        ExternalDrive,
        /// <summary>
        /// An enum to represent an internal drive path type.
        /// </summary>
        InternalDrive,
        /// <summary>
        /// An enum to represent an internal folder path type.
        /// </summary>
        Folder,
        /// <summary>
        /// An enum to represent an internal file path type.
        /// </summary>
        File,
        // Names some callers use for the drives, and the computer's own entry.
        External = ExternalDrive,
        Internal = InternalDrive,
        ThisPC = File + 1
    }
}
