namespace Torrora.Media.Format.MPEG4.Boxes
{
    /// <summary>
    /// A video sample entry of the sample description table, named by its four-character code. Only an
    /// avc1 entry carries an avcC box; for other entries it stays null.
    /// </summary>
    public class VideoSampleBox : Box
    {
        private readonly string _typeAsString;

        public VideoSampleBox(int size, int type, string typeAsString)
            : base(size, type)
        {
            _typeAsString = typeAsString;
        }

        public string TypeAsString
        {
            get { return _typeAsString; }
        }

        public VideoAvcCBox VideoAvcCBox { get; set; }
    }

    /// <summary>
    /// The avc1 (H.264) visual sample entry: coded size, resolutions, frame count and compressor name.
    /// </summary>
    public class VideoAvc1SampleBox : VideoSampleBox
    {
        public VideoAvc1SampleBox(int size, int type, string typeAsString)
            : base(size, type, typeAsString)
        {
        }

        public short Width { get; set; }

        public short Height { get; set; }

        public int HiRes { get; set; }

        public int LoRes { get; set; }

        public short FrameCount { get; set; }

        public string CompressorName { get; set; }
    }

    /// <summary>
    /// The start of the AVC decoder configuration record: configuration version, profile indication,
    /// profile compatibility and level.
    /// </summary>
    public class VideoAvcCBox : Box
    {
        private readonly byte[] _extraData;

        public VideoAvcCBox(int size, int type, byte[] extraData)
            : base(size, type)
        {
            _extraData = extraData;
        }

        /// <summary>The AVCProfileIndication byte, the second of the record.</summary>
        public H264ProfileType ProfileType
        {
            get { return (H264ProfileType)_extraData[1]; }
        }
    }
}
