using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// Equality and hashing use only the ID, so two items with equal IDs are the same key in a
    /// collection even if other data differ.
    /// </summary>
    public abstract class MusicItem : IMediaItem
    {
        private IMusicLibrary _owner;
        protected IMediaRef _id;

        protected MusicItem(IMediaRef id)
        {
            _id = id;
        }

        protected MusicItem(IMusicLibrary owner, IMediaRef id)
        {
            _owner = owner;
            _id = id;
        }

        public abstract IFilePath Location { get; }
        public abstract string Name { get; }

        protected IMusicLibrary Owner
        {
            get { return _owner; }

            set { _owner = value; }
        }

        public IMediaRef Id
        {
            get { return _id; }
        }

        protected virtual void OnOwnerChanged()
        { }

        public override bool Equals(object other)
        {
            var otherItem = other as MusicItem;
            return otherItem != null && _id.Equals(otherItem._id);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// Setting the owner again to an equal library is a no-op. A different library is logged
        /// and rejected, since an item can have only one owner.
        /// </summary>
        public void SetOwner(IMusicLibrary library)
        {
            if (Owner == null)
            {
                Owner = library;
                OnOwnerChanged();
            }
            else if (!library.Equals(Owner))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG,
                    string.Format(
                        "Failed to assign an owner to this music item because it is already owned. ID: {0}, Name {1}",
                        Id, Name));

                // this is an programming logic error. There is no correct way to recover
                // from this error because:
                // a) if we throw away the existing owner we risk leaving the old owner in an
                // indeterminant state.
                // b) if we throw away the new owner we break the requesters assumption that
                // the item will have an owner. Most likely the app will blow up anyway unless
                // we smother this exception in an adaptor somewhere!?
                throw new InvalidOperationException(
                    "Music item already has an owner. Ownership cannot be set more than once.");
            }
        }
    }
}
