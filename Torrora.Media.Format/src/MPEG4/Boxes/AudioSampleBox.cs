/*
 * Represents one audio sample entry, keeping its type as a string beside the size and numeric type
 * passed to Box.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class AudioSampleBox : Box
    {
        private readonly string _typeAsString;

        public string TypeAsString
        {
            get { return _typeAsString; }
        }

        public AudioSampleBox(int size, int type, string typeAsString)
            : base(size, type)
        {
            _typeAsString = typeAsString;
        }
    }
}
