namespace Torrora.Media.Transport
{
    /// <summary>
    /// Holds the copy policy enum.
    /// </summary>
    public class DataTransport
    {
        /// <summary>
        /// The copy command policy used when a file fails to copy.
        /// </summary>
        public enum CopyCommandPolicy
        {
            /// <summary>
            /// When the file can't be copied the sync will stop.
            /// </summary>
            Critical,

            /// <summary>
            /// When the file can't be copied the sync will move on
            /// to the next command.
            /// </summary>
            NonCritical,
            // Names the media sync engine (Torrora.Media.Sync) uses: an import stops at a failed transfer; a sync copies on past a missing
            // file (with the album art that goes with each track).
            AbortOnTransferError = Critical, CopyWithAccompanyingArt = NonCritical
        }
    }
}
