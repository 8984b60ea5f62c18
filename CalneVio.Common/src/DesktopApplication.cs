using Microsoft.Practices.Unity;

namespace CalneVio.Common
{
    /// <summary>
    /// The desktop application's shared state: its container (set by the main window) and whether
    /// it is exiting.
    /// </summary>
    public static class DesktopApplication
    {
        public static IUnityContainer Resolver { get; set; }

        public static bool IsExiting { get; set; }
    }
}
