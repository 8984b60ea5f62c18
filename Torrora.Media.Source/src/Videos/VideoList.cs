/*
 * Video list whose owner is exposed as IVideoLibrary. A clone is built around a new VideoLibrary
 * constructed from the source list's owner rather than sharing that owner instance.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Videos;

namespace Torrora.Media.Source.Videos
{
    public sealed class VideoList : FsdsList
    {
        /// <summary>
        /// Casts the base owner; throws if it is not an IVideoLibrary.
        /// </summary>
        internal new IVideoLibrary Owner => (IVideoLibrary)base.Owner;

        private VideoList(IFsdsList videoListToClone)
            : base(new VideoLibrary(((VideoList)videoListToClone).Owner), videoListToClone)
        {
        }

        public VideoList(IVideoLibrary owner, ILibraryFolder folderPath)
            : base(owner, folderPath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VideoList class.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public VideoList(IVideoLibrary owner,  IntegerFsdsListId id, string name)
            :base(owner,  id,  name)
        {
        }

        public override IFsdsList GetClone()
        {
            return new VideoList(this);
        }
    }
}
