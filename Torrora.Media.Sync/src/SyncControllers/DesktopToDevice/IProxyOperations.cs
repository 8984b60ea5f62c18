/*
 * Lets a caller force selection changes to be raised again.
 */
namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
  public interface IProxyOperations
  {
    void ForceRaiseSelectionChanges();
  }
}
