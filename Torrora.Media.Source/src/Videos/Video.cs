/*
 * A file item for a video whose status transform policy is Forbidden, with "None" as the recorded
 * reason.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Source.Videos
{
  internal sealed class Video : FsdsFileItem
  {
    internal Video(IMediaItemProvider owner, IFilePath filePath, ILibraryFolder parentFolder, IntegerFsdsFileItemId id) : base(owner, filePath, parentFolder, id)
    {
      UnsupportedTransformReason = "None";
      TransformPolicy = MediaItemStatusTransformPolicy.Forbidden;
    }
  }
}
