using System.Collections.Generic;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// An event that is raised when loading a MediaSource's library starts.
    /// </summary>
    public class MediaSourceLoadStartingEventArgs : MediaSourceEventArgs
    {
        #region Construction

        /// <summary>
        /// Instantiate the event argument for the specified source.
        /// </summary>
        /// <param name="source">The media source.</param>
        public MediaSourceLoadStartingEventArgs(MediaSource source) :
            base( source )
        {
            // Starts empty so subscribers can add to it without a null check.
            MostRecentlyAdded = new List<IDiscreteMediaItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The thumbnail access for the desktop media source of the event.
        /// </summary>
        public IThumbnailAccess ThumbnailAccess
        {
            get;
            set;
        }

        /// <summary>
        /// The settable property can replace the list with null.
        /// </summary>
        public IList<IDiscreteMediaItem> MostRecentlyAdded
        {
            get;
            set;
        }

        #endregion
    }
}
