/*
 * Holds the summary a format parser reports for a media file: audio and video encoding names, a
 * DRM flag, size, a corruption flag, the H.264 profile and an optional embedded image. Every value
 * stays mutable after construction through plain property setters.
 */
namespace Torrora.Media.Format
{
    using global::System.Drawing;

    using Torrora.Media.Format.MPEG4.Boxes;

    public class MediaFileInfo
    {
        #region Fields

        private string _audioEncoding;
        private bool _hasDRM;
        private long _sizeInBytes;
        private string _videoEncoding;
        private bool _isCorrupt;

        #endregion

        #region Construction

        /// <summary>
        /// Both constructors set H264ProfileType to UnknownProfile, and neither sets EmbeddedImage,
        /// so it stays null until assigned.
        /// </summary>
        public MediaFileInfo(string audioEncoding, string videoEncoding, bool hasDRM, long sizeInBytes, bool isCorrupt)
        {
            this._audioEncoding = audioEncoding;
            this._videoEncoding = videoEncoding;
            this._hasDRM = hasDRM;
            this._sizeInBytes = sizeInBytes;
            this._isCorrupt = isCorrupt;

            this.H264ProfileType = H264ProfileType.UnknownProfile;
        }

        public MediaFileInfo()
        {
            // These defaults describe a file no parser recognised: encodings "none", no DRM, zero
            // size and not corrupt.
            this._audioEncoding = "none";
            this._videoEncoding = "none";
            this._hasDRM = false;
            this._sizeInBytes = 0;
            this._isCorrupt = false;

            this.H264ProfileType = H264ProfileType.UnknownProfile;
        }

        #endregion

        public Image EmbeddedImage { get; set; }

        #region Exposed Properties

        /// <summary>
        /// Virtual, like HasDRM, so a subclass can compute the value instead of using the stored
        /// field.
        /// </summary>
        public virtual string AudioEncoding
        {
            get { return this._audioEncoding; }
            set { this._audioEncoding = value; }
        }

        public string VideoEncoding
        {
            get { return this._videoEncoding; }
            set { this._videoEncoding = value; }
        }

        public virtual bool HasDRM
        {
            get { return this._hasDRM; }
            set { this._hasDRM = value; }
        }

        public long SizeInBytes
        {
            get { return this._sizeInBytes; }
            set { this._sizeInBytes = value; }
        }

        public bool IsCorrupt
        {
            get { return this._isCorrupt; }
            set { this._isCorrupt = value; }
        }

        public H264ProfileType H264ProfileType { get; set; }

        #endregion
    }
}
