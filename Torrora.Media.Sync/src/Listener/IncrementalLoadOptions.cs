/*
 * Distinct bit values, 1 and 2, so both can be OR-ed into 3.
 */
namespace Torrora.Media.Sync.Listener
{
  public enum IncrementalLoadOptions
  {
    None = 0,
    LargeChanges = 1,
    SmallChanges = 1 << 1,
  }
}
