/*
 * Base for filesystem media items. It stores the owner and id, takes the parent id from the
 * owner's id, and derives `Name` from the location's file name without extension, or an empty
 * string. Equality and hash code use only the id.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.Source
{
    public abstract class FsdsItemBase : IMediaItem
    {
        private readonly IMediaItemProvider _owner;
        protected readonly IMediaRef _id;
        protected readonly IMediaRef _parentItemId;

        protected FsdsItemBase(IMediaItemProvider owner, IntegerMediaId id)
        {
            Validate.ParamNotNull(id, "id");
            _owner = owner;
            _id = id;
            // `owner` is dereferenced here, so a null owner throws even though only `id` is
            // validated.
            _parentItemId = owner.Id;
        }

        #region Implementation of IMediaItem

        public IMediaItemProvider Owner
        {
            get { return _owner; }
        }

        public IMediaRef Id
        {
            get { return _id; }
        }

        #endregion

        #region Abstract Methods

        public virtual string Name
        {
            get { return Location.FileNameWithoutExtension ?? String.Empty; }
        }

        #endregion

        #region Existence

        public abstract IFilePath Location { get; }

        #endregion

        public override bool Equals(object other)
        {
            // Any two `FsdsItemBase` objects with equal ids are equal, whatever their type or
            // location.
            return other is FsdsItemBase && _id.Equals(((FsdsItemBase) other)._id);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
    }
}
