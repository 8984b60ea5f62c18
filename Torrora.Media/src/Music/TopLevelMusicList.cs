/*
 * Virtual, top-level music list that holds no tracks of its own and yields file media items only
 * through a delegate given at construction, which is called again on each request. The music-track
 * members report empty or zero, while the keyed lookups, the filter text, the file types and both
 * setters throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Music
{
    public class TopLevelMusicList : ITopLevelMusicList
    {
        private readonly string _name;
        /// <summary>
        /// Called on every GetMediaItems request for IFileMediaItem, so results follow whatever the
        /// delegate returns at that moment.
        /// </summary>
        private readonly Func<IEnumerable<IFileMediaItem>> _getMediaItemsFunc;

        public TopLevelMusicList(string name, Func<IEnumerable<IFileMediaItem>> getMediaItemsFunc)
        {
            _name = name;
            _getMediaItemsFunc = getMediaItemsFunc;

            // The id is built from the name, so lists constructed with the same name get ids from
            // the same input.
            Id = new IntegerTopLevelListId(name);
        }
        public IMediaRef Id { get; private set; }
        public ILocation Location
        {
            get { return null; }
        }
        public string Name
        {
            get { return _name; }
        }
        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // Exact type match only: asking for IMediaItem or any other type yields an empty
            // sequence, even though the items would qualify.
            if (typeof(T) == typeof(IFileMediaItem))
            {
                return _getMediaItemsFunc().Cast<T>();
            }
            return Enumerable.Empty<T>();
        }
        /// <summary>
        /// No leaf items, even when the delegate returns files.
        /// </summary>
        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            yield break;
        }
        public IMusicTrack this[IMediaRef mediaItemId]
        {
            // Count is 0 and Items is empty, so there is nothing for a keyed lookup to find.
            get { throw new NotSupportedException(); }
        }
        public int Count
        {
            get { return 0; }
        }
        public IEnumerable<IMusicTrack> Items
        {
            get { yield break; }
        }
        public bool ContainsKey(IMediaRef mediaItemId)
        {
            return false;
        }
        public bool IsSupported
        {
            get { return true; }
            // Support cannot be changed; the getter is fixed at true.
            set { throw new NotSupportedException(); }
        }

        public string FilterText
        {
            get { throw new NotSupportedException(); }
        }

        public IEnumerable<string> FileTypes
        {
            get { throw new NotSupportedException(); }
        }

        IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reports false, and IsAllMediaList below is also false and cannot be set.
        /// </summary>
        public bool IsAllItemsProvider { get { return false; } }

        public bool IsAllMediaList
        {
            get { return false; }
            set { throw new NotSupportedException(); }
        }

        public bool IsVirtual
        {
            // Fixed at true; the list's contents come only from the delegate.
            get { return true; }
        }
    }
}
