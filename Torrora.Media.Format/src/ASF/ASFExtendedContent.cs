/*
 * Carries the one value kept from an extended content description object: its embedded picture.
 */
using System.Drawing;

namespace Torrora.Media.Format.ASF
{
    public class ASFExtendedContent : ASFObject
    {
        public Image EmbeddedImage { get; set; }
    }
}
