/*
 * Holds the top-level header object: its advertised child count, two reserved bytes, the child
 * objects the header reader recognises, and the number of children it skipped. A child property
 * stays null when that object was absent. ExtendedContentObject also stays null when no image was
 * requested.
 */
namespace Torrora.Media.Format.ASF
{
    public class ASFHeaderObject : ASFObject
    {
        /// <summary>
        /// Child count as read. The reader throws if the number of children it actually walks
        /// differs.
        /// </summary>
        private int _number_of_header_objects;
        private byte _reserved1;
        private byte _reserved2;
        private ASFFilePropertiesObject _fileProperties;
        private ASFContentEncryptionObject _encryptionObject;
        private ASFCodecObject _codecListObject;
        /// <summary>
        /// Also counts an extended content object that was skipped because no image was requested.
        /// </summary>
        private int _numberOfIgnoredObjects;

        public int Number_of_header_objects
        {
            get { return _number_of_header_objects; }
            set { _number_of_header_objects = value; }
        }

        public byte Reserved1
        {
            get { return _reserved1; }
            set { _reserved1 = value; }
        }

        public byte Reserved2
        {
            get { return _reserved2; }
            set { _reserved2 = value; }
        }

        public ASFFilePropertiesObject FileProperties
        {
            get { return _fileProperties; }
            set { _fileProperties = value; }
        }

        public ASFContentEncryptionObject EncryptionObject
        {
            get { return _encryptionObject; }
            set { _encryptionObject = value; }
        }

        public ASFCodecObject CodecListObject
        {
            get { return this._codecListObject; }
            set { this._codecListObject = value; }
        }

        public int NumberOfIgnoredObjects
        {
            get { return _numberOfIgnoredObjects; }
            set { _numberOfIgnoredObjects = value; }
        }

        /// <summary>
        /// Set only when the header reader was asked to retrieve the embedded image.
        /// </summary>
        public ASFExtendedContent ExtendedContentObject { get; set; }
    }
}
