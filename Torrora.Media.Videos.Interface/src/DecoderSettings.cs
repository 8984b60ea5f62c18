using System.Text;

namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// Chooses which decoder family reads the input file.
    /// </summary>
    public class DecoderSettings
    {
        /// <summary>
        /// The first member, DirectShow, is the default when PreferredDecoder is not set, so
        /// MainConcept is used only when asked for.
        /// </summary>
        public enum Decoder
        {
            /// <summary>
            /// Request a DirectShow decoder to be used.
            /// </summary>
            DirectShow,
            /// <summary>
            /// Request a MainConcept decoder to be used, or DirectShow as a fallback.
            /// </summary>
            AttemptMainConcept,
            /// <summary>
            /// Request a MainConcept decoder regardless of other settings.
            /// </summary>
            ForceMainConcept
        }

        /// <summary>
        /// Gets or sets the preferred decoder to use
        /// </summary>
        public Decoder PreferredDecoder { get; set; }
    }
}
