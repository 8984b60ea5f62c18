/*
 * Links a sample table box to its sample description box. The reference starts null and TrackBox
 * dereferences it directly.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class SampleTableBox : Box
    {
        private SampleDescriptionBox _sampleDescriptionBox;

        public SampleTableBox(int size, int type)
            : base(size, type)
        {
        }

        public SampleDescriptionBox SampleDescriptionBox
        {
            get { return _sampleDescriptionBox; }
            set { _sampleDescriptionBox = value; }
        }

    }
}
