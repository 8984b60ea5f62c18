// Namespaces under Torrora.Application.Utilities that media parts import (Torrora.Media IdResolution, Torrora.Media.Device
// Registration, Torrora.Media.Format Extensions, Torrora.Media.Sync Exceptions/Helpers/Log/Support, CalneVio.Media StaticResources/Stopwatch)
// without using a name from them. A namespace exists only through a type, so each holds one
// empty internal marker.
namespace Torrora.Application.Utilities.IdResolution { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Registration { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Extensions { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Exceptions { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Helpers { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Log { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Support { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.StaticResources { internal static class NamespaceMarker { } }
namespace Torrora.Application.Utilities.Stopwatch { internal static class NamespaceMarker { } }
