/*
 * Gives an item's size as a long, using the sync set context.
 */
namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
  public interface IFileSizeCalculator
  {
    long SizeOf( IMediaItem item, ISyncSetContext context );
  }
}
