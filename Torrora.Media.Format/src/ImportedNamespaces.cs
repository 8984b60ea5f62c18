// Namespaces that some sources import but take no type from (VideoComparer, BbThumbsDriveDb).
// They are declared here so the imports resolve.
namespace Torrora.Media.Format.VideoRetrieval { }
namespace Torrora.Common.Filesystem.Extensions { }
