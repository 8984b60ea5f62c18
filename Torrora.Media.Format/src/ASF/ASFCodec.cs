/*
 * Holds one entry of a codec list as the codec list reader fills it in: a numeric type, two
 * length-prefixed Unicode strings and an opaque information blob. The type is the only field the
 * class interprets. Its two predicates compare it with fixed values, and the media-info conversion
 * and the audio-only check rely on them.
 */
using System;

namespace Torrora.Media.Format.ASF
{
    public class ASFCodec
    {
        /// <summary>
        /// Codec type, read as a little-endian 16-bit value. The predicates below recognise only 1
        /// and 2, so for any other value both return false.
        /// </summary>
        private short _type;
        /// <summary>
        /// Number of UTF-16 characters, not bytes, that the reader consumed for Name.
        /// </summary>
        private short _nameLength;
        private string _name;
        private short _descriptionLength;
        private string _description;
        /// <summary>
        /// Byte count that the reader passes straight to ReadBytes, so a negative value there
        /// throws InvalidDataException.
        /// </summary>
        private short _informationLength;
        private byte[] _information;

        public short Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public short NameLength
        {
            get { return _nameLength; }
            set { _nameLength = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public short DescriptionLength
        {
            get { return _descriptionLength; }
            set { _descriptionLength = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public short InformationLength
        {
            get { return _informationLength; }
            set { _informationLength = value; }
        }

        public byte[] Information
        {
            get { return _information; }
            set { _information = value; }
        }

        /// <summary>
        /// Returns true if this codec has video or audio and video stream types.
        /// </summary>
        public bool HasVideo()
        {
            // True only for type 1. Because the two predicates test different values, no codec
            // counts as both video and audio.
            return _type == 0x0001;
        }

        /// <summary>
        /// Returns true if this codec has only an audio stream.
        /// </summary>
        public bool HasAudio()
        {
            return _type == 0x0002;
        }

    }
}
