using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.Device
{
  ///<summary>
  /// Device item helper function to fix media items Id that are too long (> 32bit)
  /// Item with invalid Ids are passed through this fix to generate a valid Id
  /// The Id is also used to determined whether the item is stored in main memory or memory card
  ///</summary>
  public class DeviceItemHelper
  {
    private const long InternalMask = 0xffffffff;

    /// <summary>
    /// Internal ids are the 32-bit path hash; card ids shift the hash into the upper 32 bits, e.g.
    /// hash 5 gives 5 &lt;&lt; 32 = 21474836480, low half zero.
    /// </summary>
    public static long GenerateDeviceItemId( IFilePath filePath, bool isInternal )
    {
      // The drive part is removed first so the same relative path hashes the same way wherever the
      // drive is mounted.
      var hashCode = filePath.RemovedDriveQualification().GetHashCode();

      if (isInternal)
      {
        return hashCode;
      }
      return ((long) hashCode) << 32;
    }

    public static bool IsInternal( long id )
    {
      // True when the id is a 32-bit value, as an internal id is, even a negative one; a card id
      // has the hash in the high 32 bits and a zero low half, so it fails this test.
      return id == (int) id;
    }
  }
}
