// Namespaces under Torrora.Application.Utilities that media parts import (054 IdResolution, 057
// Registration, 058 Extensions, 061 Exceptions/Helpers/Log/Support, 038 StaticResources/Stopwatch)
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
