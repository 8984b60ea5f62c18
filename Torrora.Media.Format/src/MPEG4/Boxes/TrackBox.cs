/*
 * Answers questions about one track by walking media box, media info, sample table and sample
 * description; every link in that chain must already be set.
 */
using System;

namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class TrackBox : Box
    {
        private MediaBox _mediaBox;

        public TrackBox(int size, int type)
            : base(size, type)
        {

        }

        public MediaBox MediaBox
        {
            get { return _mediaBox; }
            set { _mediaBox = value; }
        }

        public bool IsAudioTrack()
        {
            return _mediaBox.HandlerBox.IsAudioHandler();
        }

        public string GetAudioEncoding()
        {
            // Appends each type with a comma, so types "a" and "b" give "a,b," and TrimEnd makes
            // "a,b"; no samples give an empty string.
            string audioFormats = "";
            foreach (AudioSampleBox sample in _mediaBox.MediaInfoBox.SampleTableBox.SampleDescriptionBox.AudioSamples)
            {
                audioFormats += sample.TypeAsString + ",";
            }
            return audioFormats.TrimEnd(',');
        }

        public string GetVideoEncoding()
        {
            string videoFormats = "";
            foreach (VideoSampleBox sample in _mediaBox.MediaInfoBox.SampleTableBox.SampleDescriptionBox.VideoSamples)
            {
                videoFormats += sample.TypeAsString + ",";
            }
            return videoFormats.TrimEnd(',');
        }

        public H264ProfileType GetH264ProfileType()
        {
            // The first video sample with an AVC configuration box decides the profile and later
            // ones are skipped; UnknownProfile remains if none has one.
            H264ProfileType profileType = H264ProfileType.UnknownProfile;
            foreach (VideoSampleBox sample in _mediaBox.MediaInfoBox.SampleTableBox.SampleDescriptionBox.VideoSamples)
            {
                if (sample.VideoAvcCBox != null)
                {
                    profileType = sample.VideoAvcCBox.ProfileType;
                    break;
                }
            }
            return profileType;
        }
    }
}
