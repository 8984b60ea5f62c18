/*
 * Sets up Prism's Unity bootstrapper. The container is built up front so App can use it before
 * Run. The module catalog holds DesktopHelperApplication plus the modules found in a
 * DesktopHelperModules folder beside the entry executable.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;

namespace CalneVioHelper
{
 internal class DesktopHelperBootstrapper : UnityBootstrapper
 {
  private readonly DirectoryModuleCatalog _catalog;
  private readonly IUnityContainer _container;
  private DesktopHelperHiddenWindow _desktopHelperHiddenWindow;

  public DesktopHelperBootstrapper()
  {
   ConstantFolders.ApplicationData.EnsureExists();
   _container = new UnityContainer();
   _catalog = new DirectoryModuleCatalog();
   _catalog.AddModule("CalneVioHelper.DesktopHelperApplication", typeof(DesktopHelperApplication).AssemblyQualifiedName);
   _catalog.ModulePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "DesktopHelperModules");
  }

  public IUnityContainer Container
  {
   get { return _container; }
  }

  protected override IUnityContainer CreateContainer()
  {
   return _container;
  }

  protected override DependencyObject CreateShell()
  {
   // Creates the window once and returns the same instance on later calls. Its constructor
   // registers it in the container and wires the tray and event handlers.
   if(_desktopHelperHiddenWindow == null)
   {
    _desktopHelperHiddenWindow = new DesktopHelperHiddenWindow(_container);
   }
   return _desktopHelperHiddenWindow;
  }

  protected override IModuleCatalog GetModuleCatalog()
  {
   return _catalog;
  }
 }
}
