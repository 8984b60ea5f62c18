/*
 * Holds the fixed-layout fields of a file properties object exactly as read, with no unit
 * conversion or interpretation.
 */
using System;

namespace Torrora.Media.Format.ASF
{
    public class ASFFilePropertiesObject : ASFObject
    {
        /// <summary>
        /// Decoded with the same byte order as object GUIDs.
        /// </summary>
        private Guid _fileID;
        /// <summary>
        /// The size stored inside the object. It is separate from ASFFile.FileSize, which is the
        /// actual stream length, and the two are not compared.
        /// </summary>
        private long _fileSize;
        /// <summary>
        /// Raw 64-bit value, not converted to a date type.
        /// </summary>
        private long _creationDate;
        private long _dataPacketsCount;
        /// <summary>
        /// Raw value with no scaling; the same applies to SendDuration and Preroll.
        /// </summary>
        private long _playDuration;
        private long _sendDuration;
        private long _preroll;
        /// <summary>
        /// Raw 32-bit bit field, not decoded here.
        /// </summary>
        private int _flags;
        /// <summary>
        /// Packet sizes and bit rate are held as signed 32-bit values, so a stored value above
        /// int.MaxValue reads as negative.
        /// </summary>
        private int _minDataPacketSize;
        private int _maxDataPacketSize;
        private int _maxBitRate;

        public Guid FileID
        { 
            get { return _fileID; }
            set { _fileID = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public long CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public long DataPacketsCount
        {
            get { return _dataPacketsCount; }
            set { _dataPacketsCount = value; }
        }

        public long PlayDuration
        {
            get { return _playDuration; }
            set { _playDuration = value; }
        }

        public long SendDuration
        {
            get { return _sendDuration; }
            set { _sendDuration = value; }
        }

        public long Preroll
        {
            get { return _preroll; }
            set { _preroll = value; }
        }

        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public int MinDataPacketSize
        {
            get { return _minDataPacketSize; }
            set { _minDataPacketSize = value; }
        }

        public int MaxDataPacketSize
        {
            get { return _maxDataPacketSize; }
            set { _maxDataPacketSize = value; }
        }

        public int MaxBitRate
        {
            get { return _maxBitRate; }
            set { _maxBitRate = value; }
        }
    }
}
