// Namespaces that some sources import but take no type from (FsdsLibrary, FsdsList, FsdsAllItemsList,
// Fsds*EventArgs, MusicAlbum, MusicLibrary, MusicLibraryChangeDetector). They are declared here so the imports resolve.
namespace Torrora.Common.Utilities.Reflection { }
namespace Torrora.Common.Utilities.Conversions { }
namespace Torrora.Common.Utilities.Resources { }
namespace Torrora.Common.Filesystem.TorroraMedia { }
namespace Torrora.Common.Filesystem.FilePathServices { }
namespace Torrora.Media.Metadata { }
namespace Torrora.Media.RecordingSource { }
namespace Torrora.Media.Thumbnails { }
namespace Torrora.Media.Utilities { }
namespace Torrora.Media.Device { }
namespace Torrora.Media.FsdsItemCollection { }
namespace Torrora.Media.Music.Import { }
namespace CalneVio.Services.Interfaces.Constants { }
namespace CalneVio.Services.Interfaces.Device { }
namespace CalneVio.Services.Interfaces.Network { }
namespace CalneVio.Common.Storage { }
