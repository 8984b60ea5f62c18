// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess.Accessors
{
    /// <summary>
    /// Mutable record of one file in a sync transaction: a media type code, media id, optional
    /// parent media id, path, original and compressed sizes, and a source signature. Every property
    /// reads and writes its backing field directly, with no checks.
    /// </summary>
    public class SyncTransactionInfo
    {
        private char _mediaType;
        private long _mediaId;
        private long _parentMediaId;
        private string _filePath;
        private long _fileSize;
        private long _compressedSize;
        private string _sourceSignature;

        /// <summary>
        /// Leaves every field at its default, so callers can fill in properties one by one. Numbers
        /// are zero, strings are null and the media type is the null character.
        /// </summary>
        public SyncTransactionInfo()
        {
        }

        /// <summary>
        /// Sets everything except the parent id, which stays 0; use the seven-argument overload
        /// when the item has a parent.
        /// </summary>
        public SyncTransactionInfo(char mediaType, long mediaId, string filePath, long fileSize, long compressedSize,
            string sourceSignature)
        {
            _mediaType = mediaType;
            _mediaId = mediaId;
            _filePath = filePath;
            _fileSize = fileSize;
            _compressedSize = compressedSize;
            _sourceSignature = sourceSignature;
        }

        /// <summary>
        /// Same as the six-argument constructor but also sets ParentMediaId. The parent id comes
        /// last in the argument list, even though its field is declared earlier.
        /// </summary>
        public SyncTransactionInfo(char mediaType, long mediaId, string filePath, long fileSize, long compressedSize,
            string sourceSignature, long parentMediaId)
        {
            _mediaType = mediaType;
            _mediaId = mediaId;
            _parentMediaId = parentMediaId;
            _filePath = filePath;
            _fileSize = fileSize;
            _compressedSize = compressedSize;
            _sourceSignature = sourceSignature;
        }

        public char MediaType
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }

        public long MediaId
        {
            get { return _mediaId; }
            set { _mediaId = value; }
        }

        public long ParentMediaId
        {
            get { return _parentMediaId; }
            set { _parentMediaId = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }


        public long CompressedSize
        {
            get { return _compressedSize; }
            set { _compressedSize = value; }
        }

        public string SourceSignature
        {
            get { return _sourceSignature; }
            set { _sourceSignature = value; }
        }
    }
}
