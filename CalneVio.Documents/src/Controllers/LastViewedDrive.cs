namespace CalneVio.Documents.Controllers
{
    /// <summary>
    /// Represents what the last viewed drive was.
    /// </summary>
    public enum LastViewedDrive
    {
        /// <summary>
        /// Unknown is the first member and so the default value.
        /// </summary>
        Unknown,
        External,
        Internal,
        // No drive viewed yet (the name the controller uses).
        Null = Unknown
    }
}
