/*
 * A picture-library flavour of FsdsList whose Owner is typed as IPictureLibrary. Cloning goes
 * through a private constructor that gives the copy a new PictureLibrary built from the original's
 * owner.
 */
using Torrora.Media.FileSystem;
using Torrora.Media.Pictures;

namespace Torrora.Media.Source.Pictures
{
    public sealed class PictureList : FsdsList
    {
        /// <summary>
        /// The argument must be a PictureList, or the cast throws InvalidCastException. The clone
        /// receives a new PictureLibrary wrapping the original's owner, not the owner itself.
        /// </summary>
        private PictureList(IFsdsList pictureListToClone)
            : base(new PictureLibrary(((PictureList)pictureListToClone).Owner), pictureListToClone)
        {
        }

        public PictureList(IPictureLibrary owner, ILibraryFolder folderPath)
            : base(owner, folderPath)
        {
        }

        public PictureList(IPictureLibrary owner, IntegerFsdsListId id, string name)
            : base(owner, id, name)
        {
        }

        internal new IPictureLibrary Owner
        {
            get
            {
                return (IPictureLibrary)base.Owner;
            }
        }

        public override IFsdsList GetClone()
        {
            return new PictureList(this);
        }
    }
}
