// Namespaces that some sources import but take no type from. They are declared here so the imports resolve.
namespace Torrora.Media.Transport.Interfaces.Exceptions { }
namespace Torrora.Media.Transport.DataTransportImp { }
namespace Torrora.Media.CommandRunner.CommandResponses { }
namespace Torrora.Application.Logging.Logging { }
namespace CalneVio.Common.VisualTree { }
namespace CalneVio.Common.Filesystem { }
namespace CalneVio.Common.Monitors { }
namespace CalneVio.Documents.Properties { }
