// Namespaces that some sources import but take no type from (DeviceManager, DesktopDriveInfo,
// GallaViaDriveInfo, UsbFailureInfo, MusicTrackFileIdentityDetector, DriveSpaceInfo, IGallaViaInfo,
// IGallaViaDriveInfo, MediaDestinationType). They are declared here so the imports resolve.
namespace CalneVio.Common.Exceptions { }
namespace CalneVio.Common.Storage { }
namespace CalneVio.Common.DeviceCategories { }
namespace CalneVio.Services.DeviceManager.Transport { }
namespace Torrora.Common.Utilities.Storage { }
namespace Torrora.Media.Filesystem { }
namespace Torrora.Media.Transport { }
