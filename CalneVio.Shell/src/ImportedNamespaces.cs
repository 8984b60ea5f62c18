// Namespaces the Shell's files import without using a name from them (CalneVio.Shell.Util, .Config,
// .Properties, .ViewModel.Interfaces; CalneVio.Common.Config, .IoC, .Logging, .ProductConstants,
// .RelayClient.Services; CalneVio.Device.Applications; CalneVio.Services.NativeMethods, .Policy).
// A namespace exists only through a type, so each holds one empty internal marker.
namespace CalneVio.Shell.Util { internal static class NamespaceMarker { } }
namespace CalneVio.Shell.Config { internal static class NamespaceMarker { } }
namespace CalneVio.Shell.Properties { internal static class NamespaceMarker { } }
namespace CalneVio.Shell.ViewModel.Interfaces { internal static class NamespaceMarker { } }
namespace CalneVio.Common.Config { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Common.IoC { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Common.Logging { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Common.ProductConstants { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Common.RelayClient.Services { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Device.Applications { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Services.NativeMethods { internal static class ShellNamespaceMarker { } }
namespace CalneVio.Services.Policy { internal static class ShellNamespaceMarker { } }
