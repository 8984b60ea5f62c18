// Namespaces that some sources import but take no type from (UnifiedFileVolume, UnifiedFileSystemHelper,
// Win32FileSystem, IStreamBuilder, IFileLocation). They are declared here so the imports resolve.
namespace Torrora.Common.Filesystem.IO { }
namespace Torrora.Common.Filesystem.Shell.Exceptions { }
namespace Torrora.Common.CodeContracts { }
namespace Torrora.Common.Utilities.Logging { }
