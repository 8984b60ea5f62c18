/*
 * Gives an item's size on disk as a long, with no context.
 */
namespace Torrora.Media.Sync.SyncSets.Components.Calculator
{
  public interface ISizeOnDiskCalculator
  {
    long SizeOf( IMediaItem item );
  }
}
