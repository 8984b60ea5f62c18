namespace Torrora.Media.Sync.MobileMediaSync
{
  public enum TleArchiveType
  {
    /// <summary>
    /// Creates a full library (desktop, SIL-1, and media players) TLE archive and saves it on desktop media. 
    /// </summary>
    FullLibrary,
    /// <summary>
    /// Builds the archive for the device library only.
    /// </summary>
    DeviceLibrary,
    Incremental // denotes the library structure has changed since the last time and thus the library hash for this library
    // is different now. 
  }
}
