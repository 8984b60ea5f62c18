/*
 * Holds what is known about one video file and compares two such records field by field. That
 * covers its id, path, picture and audio properties, thumbnail bytes, length, codec tag, and
 * whether it is supported and why not. Constructors accept either the wrapped id and path types or
 * a plain long and string. The AsInt64 and AsString properties give the same two-way view
 * afterwards. Hash codes come from the media id alone; this stays consistent with Equals because
 * the id is one of the compared fields.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess.Accessors
{
    public class VideoInfo
    {
        /// <summary>
        /// Chains to the main constructor with id 0, a null path, zero measurements, no thumbnail,
        /// false flags and "None" as the unsupported reason. FilePath is therefore null until it is
        /// set.
        /// </summary>
        public VideoInfo() : this(new IntegerFsdsFileItemId(0), null, 0, 0, 0, 0, 0, null, false, 0, null, false, "None", 0, 0, 0, false)
        {
        }

        public VideoInfo(IntegerFsdsFileItemId mediaId, IFilePath filePath, uint height, uint width, float fps, uint asr, uint bitrate,
            byte[] img, bool supported, long lengthOfVideoInSeconds, string fourCc, bool hasSupportedFourCc, string unsupportedReason, uint numberOfAudioChannels, uint averageAudioBitrate, int h264ProfileTypeAsInt, bool hasAC3Audio)
        {
            FilePath = filePath;
            AverageBitrate = bitrate;
            MediaId = mediaId;
            Height = height;
            Width = width;
            FramesPerSecond = fps;
            AudioSampleRate = asr;
            Thumbnail = img;
            Supported = supported;
            LengthOfVideoInSeconds = lengthOfVideoInSeconds;
            FourCC = fourCc;
            HasSupportedFourCC = hasSupportedFourCc;
            UnsupportedReason = unsupportedReason;
            NumberOfAudioChannels = numberOfAudioChannels;
            AverageAudioBitrate = averageAudioBitrate;
            H264ProfileType = h264ProfileTypeAsInt;
            HasAC3Audio = hasAC3Audio;
        }

        /// <summary>
        /// Wraps the raw id and path string in their filesystem types and forwards every other
        /// argument unchanged.
        /// </summary>
        public VideoInfo(long mediaId, string filePath, uint height, uint width, float fps, uint asr, uint bitrate,
            byte[] img, bool supported, long lengthOfVideoInSeconds, string fourCc, bool hasSupportedFourCc, string unsupportedReason, uint numberOfAudioChannels, uint averageAudioBitrate, int h264ProfileTypeAsInt, bool hasAC3Audio)
            : this(new IntegerFsdsFileItemId(mediaId), new FilePath(filePath), height, width, fps, asr, bitrate,
                img, supported, lengthOfVideoInSeconds, fourCc, hasSupportedFourCc, unsupportedReason, numberOfAudioChannels, averageAudioBitrate, h264ProfileTypeAsInt, hasAC3Audio)
        {
        }

        public IntegerFsdsFileItemId MediaId { get; set; }

        /// <summary>
        /// Setting this replaces MediaId with a new wrapper, e.g. assigning 42 stores a new
        /// IntegerFsdsFileItemId built from 42.
        /// </summary>
        public long MediaIdAsInt64
        {
            get { return MediaId.AsInt64; }
            set { MediaId = new IntegerFsdsFileItemId(value); }
        }
        public IFilePath FilePath { get; set; }
        /// <summary>
        /// The getter reads OriginalPath from FilePath, so FilePath must be non-null. The
        /// parameterless constructor leaves it null.
        /// </summary>
        public string FilePathAsString
        {
            get { return FilePath.OriginalPath; }
            set { FilePath = new FilePath(value); }
        }

        public uint Height { get; set; }
        public uint Width { get; set; }
        public float FramesPerSecond { get; set; }
        public uint AudioSampleRate { get; set; }
        public uint AverageBitrate { get; set; }
        public byte[] Thumbnail { get; set; }
        public long LengthOfVideoInSeconds { get; set; }

        public bool Supported { get; set; }
        public string FourCC { get; set; }
        public bool HasSupportedFourCC { get; set; }
        public string UnsupportedReason { get; set; }
        public uint NumberOfAudioChannels { get; set; }
        public uint AverageAudioBitrate { get; set; }
        public int H264ProfileType { get; set; }
        public bool HasAC3Audio { get; set; }

        /// <summary>
        /// Returns true only when obj is a VideoInfo and every listed field matches; Width and
        /// H264ProfileType take no part. FilePath.Equals is called on this instance's path, so that
        /// path must not be null. Thumbnail uses == on arrays, which compares references, so equal
        /// bytes in separate arrays do not match. FramesPerSecond is compared as an exact float.
        /// </summary>
        public override bool Equals(object obj)
        {
            VideoInfo vid = obj as VideoInfo;
            if (vid == null)
                return false;

            if (AudioSampleRate == vid.AudioSampleRate
                && AverageBitrate == vid.AverageBitrate
                && FilePath.Equals(vid.FilePath)
                && FourCC == vid.FourCC
                && FramesPerSecond == vid.FramesPerSecond
                && Height == vid.Height
                && MediaId == vid.MediaId
                && Supported == vid.Supported
                && Thumbnail == vid.Thumbnail
                && LengthOfVideoInSeconds == vid.LengthOfVideoInSeconds
                && HasSupportedFourCC == vid.HasSupportedFourCC
                && UnsupportedReason == vid.UnsupportedReason
                && NumberOfAudioChannels == vid.NumberOfAudioChannels
                && AverageAudioBitrate == vid.AverageAudioBitrate
                && HasAC3Audio == vid.HasAC3Audio)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return MediaId.GetHashCode();
        }
    }
}
