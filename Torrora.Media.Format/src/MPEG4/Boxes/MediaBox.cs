/*
 * Groups a media box's handler box and media information box. Both start null and are assigned
 * after construction.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class MediaBox : Box
    {
        private MediaInfoBox _mediaInfoBox;
        private HandlerBox _handlerBox;

        public MediaBox(int size, int type)
            : base(size, type)
        {

        }

        /// <summary>
        /// TrackBox.IsAudioTrack reads this directly, so it must be set before that call.
        /// </summary>
        public HandlerBox HandlerBox
        {
            get { return _handlerBox; }
            set { _handlerBox = value; }
        }

        public MediaInfoBox MediaInfoBox
        {
            get { return _mediaInfoBox; }
            set { _mediaInfoBox = value; }
        }
    }
}
