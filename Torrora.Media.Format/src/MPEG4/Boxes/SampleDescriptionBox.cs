/*
 * Keeps the sample entries of a sample description box in separate audio and video lists. TrackBox
 * walks these lists to report encodings and the H.264 profile.
 */
using System.Collections.Generic;

namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class SampleDescriptionBox : Box
    {
        private List<AudioSampleBox> _audioSamples;
        private List<VideoSampleBox> _videoSamples;

        /// <summary>
        /// Both lists start empty, so TrackBox loops run zero times for a box with no entries. The
        /// setters can swap in other lists, which TrackBox then reads.
        /// </summary>
        public SampleDescriptionBox(int size, int type)
            : base(size, type)
        {
            _audioSamples = new List<AudioSampleBox>();
            _videoSamples = new List<VideoSampleBox>();
        }

        public List<AudioSampleBox> AudioSamples
        {
            get { return _audioSamples; }
            set { _audioSamples = value; }
        }

        public List<VideoSampleBox> VideoSamples
        {
            get { return _videoSamples; }
            set { _videoSamples = value; }
        }
    }
}
