/*
 * Base for media items held by a provider. It stores the owning provider, the item's id and the
 * owner's id taken at construction, and it bases equality and hashing on the id alone. Derived
 * types supply the location, from which the default name is read.
 */
namespace Torrora.Media.FileSystem
{
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Media.Common;
    using System;
    
    public abstract class FsdsItemBase : IMediaItem
    {
        #region Fields

        private IMediaItemProvider _owner;

        protected readonly IMediaRef _id;

        /// <summary>
        /// Read once from owner.Id in the constructor, so setting Owner later does not change it.
        /// </summary>
        protected readonly IMediaRef _parentItemId;

        #endregion

        #region Constructors and Destructors

        protected FsdsItemBase(IMediaItemProvider owner, IntegerMediaId id)
        {
            Torrora.Common.Utilities.Validate.ParamNotNull(id, "id");
            _owner = owner;
            _id = id;
            _parentItemId = owner.Id;
        }

        #endregion

        #region Public Properties

        public abstract ILocation Location { get; }
        public IMediaItemProvider Owner { get { return _owner; } set { _owner = value; } }
        public IMediaRef Id { get { return _id; } }

        public virtual string Name
        {
            get
            {
                //Return an empty string and not "null" in case the LeafName is set to null.
                return this.Location.LeafName ?? string.Empty;
            }
        }

        #endregion

        #region Public Methods and Operators

        public override bool Equals(object other)
        {
            // Any two FsdsItemBase instances with equal ids are equal, even when their derived
            // types or owners differ.
            return other is FsdsItemBase && _id.Equals(((FsdsItemBase)other)._id);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
        #endregion
    }
}
