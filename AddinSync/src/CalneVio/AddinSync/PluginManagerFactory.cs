/*
 * Builds a new plugin manager and returns it only as an IPluginManager interface.
 */
using CalneVio.AddinSync;

namespace CalneVio.AddinSync
{
  public class PluginManagerFactory
  {
    public static IPluginManager Create()
    {
      IPluginManager manager = new PluginManagerImpl();
      return manager;
    }    
  }
}
