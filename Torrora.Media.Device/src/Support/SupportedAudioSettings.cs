using System;

namespace Torrora.Media.Device.Support
{
    /// <summary>
    /// Type representing audio settings for known device models or capability table setting.
    /// </summary>
    public class SupportedAudioSettings
    {        
        /// <summary>
        /// Number of audio channels supported.
        /// </summary>
        public int NumberOfAudioChannels
        {
            // Defaults to zero until the capability table or model data sets it.
            get;
            set;
        }
    }
}
