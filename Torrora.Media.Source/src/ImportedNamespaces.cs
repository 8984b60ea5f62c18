// Namespaces that some sources import but take no type from (IDataSource, DeviceDataSource, DeviceDocsDataSource,
// DevicePicture, FsdsDataSourceLoader, FsdsDataSourceDetector, WMPDataSourceLoader). They are declared here so the
// imports resolve.
namespace Torrora.Media.Preferences { }
namespace Torrora.Media.GlobalState { }
namespace Torrora.Media.DeviceAutoSync { }
namespace Torrora.Media.Format.Binary.Utilities { }
namespace Torrora.Media.Source.Filesystem { }
