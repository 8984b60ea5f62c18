namespace CalneVio.Media.Model.Music
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using CalneVio.Media.Controllers.FileSystem;
    using CalneVio.Services.Tasks;
    using CalneVio.Services.Tasks.Runner;
    using Torrora.Media.Music;

    /// <summary>
    /// Handle loading and caching of Music album art.
    /// </summary>
    public sealed class AlbumArtManager
    {
        #region Fields

        /// <summary>
        /// Underlying ThumbnailMemoryManager use to manage loaded art 
        /// and to clear old art that is no longer used.
        /// </summary>
        private readonly ThumbnailMemoryManager _manager;

        /// <summary>
        /// Task pool for loading Image Gallery artwork.
        /// </summary>
        private readonly RunnerPool _taskPool;

        /// <summary>
        /// Cached loaded album art.
        /// </summary>
        private readonly Dictionary<IMusicAlbum, BitmapSource> _albumArt;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlbumArtManager"/> class.
        /// </summary>
        internal AlbumArtManager()
        {
            this._manager = new ThumbnailMemoryManager();
            this._albumArt = new Dictionary<IMusicAlbum, BitmapSource>();
            this._taskPool = new RunnerPool("Album Art Loader Pool", 5);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles loading the album art.
        /// </summary>
        /// <param name="album">The album to load</param>
        /// <param name="callbackAction">
        /// Callback action to perform after the artwork has been loaded.
        /// Note: Callback will always retain the UI thread of it's creator.
        /// </param>
        internal void GetAlbumArtAsync(IMusicAlbum album, Action<IMusicAlbum, BitmapSource> callbackAction)
        {
            Validate.ParamNotNull(album, "album");
            
            // Album may not have album art (Which is ok) so just return.
            if (album.ArtFilePath == null)
            {
                return;
            }

            // The release action drops the cached bitmap when the memory manager evicts this
            // album, so _albumArt does not grow without limit.
            this._manager.RegisterReleaseAction(
                album.Id,
                () =>
                    {
                        lock (this._albumArt)
                        {
                            this._albumArt.Remove(album);
                        }
                    });
            // The dispatcher is taken from the calling thread, so callbacks run on that thread and
            // not on a pool thread.
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);

            // Mark the item usage.
            this._manager.TouchItem(album.Id);
            lock (this._albumArt)
            {
                BitmapSource imageSource;
                if (this._albumArt.TryGetValue(album, out imageSource) && callbackAction != null)
                {
                    // A cache hit is still delivered through BeginInvoke, so the callback always
                    // runs after this method has returned.
                    dispatcher.BeginInvoke(new Action(() => callbackAction(album, imageSource)));
                    return;
                }
            }

            // Schedule an async task for loading the item.
            var task = new Task("Album Art Loader Task");
            task.IsVerboseLoggingEnabled = false;
            task.AddOperation(
                new Operation(
                    () =>
                        {
                            // The bitmap is decoded on a pool thread. Freeze in GetBitmapSource
                            // lets the UI thread use it.
                            var thumbnail = this.GetBitmapSource(album.ArtFilePath);
                            lock (this._albumArt)
                            {
                                this._albumArt[album] = thumbnail;
                            }
                            if (callbackAction != null)
                            {
                                dispatcher.BeginInvoke(new Action(() => callbackAction(album, thumbnail)));
                            }
                        }));
            this._taskPool.Schedule(task);
        }
        
        /// <summary>
        /// Given an album art file path, returns a <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="filePath">File path to album art</param>
        /// <returns>
        /// A computed <see cref="BitmapSource"/> representing the <paramref name="filePath"/>
        /// </returns>
        private BitmapSource GetBitmapSource(IFilePath filePath)
        {
            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new Uri(filePath.NativePath);

            // Setting decode pixel width to 150 by default to limit memory use.
            imageSource.DecodePixelWidth = 150;
            // OnLoad reads the whole file during EndInit, so the file is not kept open after the
            // bitmap is built.
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            imageSource.EndInit();
            // The bitmap is frozen so it can be shared across threads; one created on a pool
            // thread is otherwise usable only there.
            imageSource.Freeze();
            return imageSource;
        }

        #endregion
    }
}
