/*
 * Kinds of byte range a request may carry; None is 0 and the default.
 */
namespace Torrora.Media.Sync.Listener
{
  public enum RangeType
  {
    None,
    Explicit,
    Tail,
    StartOnly
  } ;
}
