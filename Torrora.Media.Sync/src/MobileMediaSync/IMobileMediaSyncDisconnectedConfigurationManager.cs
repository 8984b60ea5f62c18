/*
 * Per-device settings keyed by a uint device PIN: the library hashes, the baseline incremental
 * library hash and the Java apps version. It can also list the PINs of Wi-Fi-enabled devices.
 */
using System.Collections.Generic;

namespace Torrora.Media.Sync.MobileMediaSync
{
  public interface IMobileMediaSyncDisconnectedConfigurationManager
  {
    /// <summary>
    /// Both hashes come back through out parameters, in the same pair that SetLibraryHash stores.
    /// </summary>
    void GetLibraryHash( uint devicePin, out string md5Hash, out string deviceMd5Hash );
    void SetLibraryHash( uint devicePin, string md5Hash, string deviceMd5Hash ); 
    IEnumerable<uint> GetWifiEnabledDevicePins();
    string GetBaselineIncrementalLibraryHash( uint devicePin );
    void SetBaselineIncrementalLibraryHash( uint devicePin, string md5Hash );
    void SetJavaAppsVersion( uint devicePin, string javaAppsVersion );
    string GetJavaAppsVersion( uint devicePin );
  }
}
