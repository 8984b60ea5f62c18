/*
 * Reads and stores a device's import folder through a Unity container. It also gives the default
 * import folder for a friendly name and tests whether a device uses that default.
 */
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IImportPathHelper
  {
    IFolderPath GetImportPath( IUnityContainer container, IGallaViaInfo device );
    void SetImportPath( IUnityContainer container, uint pin, IFolderPath folderPath );

    IFolderPath GetDefaultImportPath( string friendlyName );
    bool IsDefaultImportPath( IUnityContainer container, IGallaViaInfo device, string friendlyName );

    MediaSource MediaSource { get; }
  }
}
