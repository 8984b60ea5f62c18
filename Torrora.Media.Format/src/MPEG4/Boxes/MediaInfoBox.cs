/*
 * Links a media information box to its sample table box. That box starts null and TrackBox reads
 * sample descriptions through it.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class MediaInfoBox : Box
    {
        private SampleTableBox _sampleTableBox;

        public SampleTableBox SampleTableBox {
            get {return _sampleTableBox;}
            set { _sampleTableBox = value; }
        }

        public MediaInfoBox(int size, int type)
            : base(size, type)
        {
        }
    }
}
