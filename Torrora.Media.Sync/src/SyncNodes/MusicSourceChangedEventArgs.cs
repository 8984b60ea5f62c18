using System;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Notify interested subscribers that the desktop's active music source has changed.
    /// </summary>
    public class MusicSourceChangedEventArgs : EventArgs
    {
        #region Set/Get Properties

        /// <summary>
        /// The new music source set for this desktop.
        /// </summary>
        public MediaSource NewMediaSource { get; private set; }

        #endregion // Set/Get Properties

        #region Construction/Disposal

        /// <summary>
        /// Initializes the event argument with the mandatory properties.
        /// </summary>
        /// <param name="newMediaSource">the new <see cref="MediaSource"/> of the music source changed event.</param>
        internal MusicSourceChangedEventArgs( MediaSource newMediaSource )
        {
            // The constructor is internal, so only this assembly raises the event.
            NewMediaSource = newMediaSource;
        }

        #endregion // Construction/Disposal
    }
}
