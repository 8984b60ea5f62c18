/*
 * Base for music items identified by an IMediaRef; equality and hashing use that id alone, so two
 * MusicItem instances with equal ids count as equal.
 */
#region

using System;
using System.Runtime.Serialization;
using Torrora.Common.Filesystem.StreamBuilders;

#endregion

namespace Torrora.Media.Music
{
    [DataContract]
    public abstract class MusicItem : IMediaItem
    {
        protected IMediaRef _id;

        #region IMediaItem Members

        protected MusicItem()
        {
            _id = null;
        }

        protected MusicItem(IMediaRef id)
        {
            _id = id;
        }

        public IMediaRef Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public abstract ILocation Location { get; }

        #endregion

        public abstract string Name { get; set; }

        public override bool Equals(object other)
        {
            var musicItem = other as MusicItem;
            // Throws NullReferenceException when this item's id is still null, as after the
            // parameterless constructor.
            return musicItem != null && _id.Equals(musicItem._id);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
    }
}
