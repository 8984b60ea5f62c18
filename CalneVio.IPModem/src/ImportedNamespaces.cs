// Namespaces the module's files import that hold no type in the program (CalneVio.Common.Logging, .Utility). A
// namespace exists only through a type, so each holds one empty internal marker.
namespace CalneVio.Common.Logging { internal static class IPModemNamespaceMarker { } }
namespace CalneVio.Common.Utility { internal static class IPModemNamespaceMarker { } }
