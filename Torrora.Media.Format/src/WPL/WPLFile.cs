/*
 * Holds the two flags that WPLBuilder derives from a playlist.
 */
namespace Torrora.Media.Format.WPL
{
    public class WPLFile
    {
        private bool _isAllMusic;
        private bool _isSmartPlaylist;
        
        /// <summary>
        /// Means something only for a smart playlist; WPLBuilder sets it false otherwise.
        /// </summary>
        public bool IsAllMusic {
            get {
                return _isAllMusic;
            }
            set {
                _isAllMusic = value;
            }
        }

        public bool IsSmartPlaylist {
            get {
                return _isSmartPlaylist;
            }
            set {
                _isSmartPlaylist = value;
            }
        }
    }
}
