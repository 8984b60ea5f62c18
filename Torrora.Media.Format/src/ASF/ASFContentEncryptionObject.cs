/*
 * Holds the fields of a content encryption object: secret data, protection type, key ID and
 * license URL, each with the byte length read just before it. ProtectionType is the only field
 * examined elsewhere, where the value "DRM" marks the file as protected.
 */
namespace Torrora.Media.Format.ASF
{
    public class ASFContentEncryptionObject : ASFObject
    {
        private string _keyId;
        /// <summary>
        /// The length fields are byte counts as stored in the stream. The strings were decoded as
        /// UTF-8 with trailing NULs trimmed, so a string can be shorter than its length.
        /// </summary>
        private int _keyIdLength;
        private string _licenseURL;
        private int _licenseURLLength;
        /// <summary>
        /// ASFFile.GetMediaFileInfo compares this with "DRM". The reader trims trailing NUL
        /// characters first, so a NUL-terminated "DRM" still matches.
        /// </summary>
        private string _protectionType;
        private int _protectionTypeLength;
        /// <summary>
        /// Raw bytes kept without interpretation.
        /// </summary>
        private byte[] _secretData;
        private int _secretDataLength;

        public int SecretDataLength
        {
            get { return _secretDataLength; }
            set { _secretDataLength = value; }
        }

        public byte[] SecretData
        {
            get { return _secretData; }
            set { _secretData = value; }
        }

        public int ProtectionTypeLength
        {
            get { return _protectionTypeLength; }
            set { _protectionTypeLength = value; }
        }

        public string ProtectionType
        {
            get { return _protectionType; }
            set { _protectionType = value; }
        }

        public int KeyIdLength
        {
            get { return _keyIdLength; }
            set { _keyIdLength = value; }
        }

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public int LicenseURLLength
        {
            get { return _licenseURLLength; }
            set { _licenseURLLength = value; }
        }

        public string LicenseURL
        {
            get { return _licenseURL; }
            set { _licenseURL = value; }
        }
    }
}
