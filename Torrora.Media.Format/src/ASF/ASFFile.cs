/*
 * Holds the result of parsing an ASF stream: the header object, the total stream length and a
 * corruption flag. It converts these into a MediaFileInfo. DRM status, codec names and the
 * embedded image are read from the header's sub-objects only when the file is not corrupt and a
 * header was found, and each sub-object is checked for null.
 */
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Extensions;

namespace Torrora.Media.Format.ASF
{
    public class ASFFile
    {
        private ASFHeaderObject _header;
        private long _fileSize;
        private bool _isCorrupt;

        public bool IsCorrupt
        {
            get { return _isCorrupt; }
            set { _isCorrupt = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public ASFHeaderObject Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public virtual MediaFileInfo GetMediaFileInfo()
        {
            var mediaFileInfo = new MediaFileInfo();
            // Size and the corrupt flag are copied even when nothing else is.
            mediaFileInfo.SizeInBytes = _fileSize;

            mediaFileInfo.IsCorrupt = _isCorrupt;
            if (!_isCorrupt && _header != null)
            {
                if (_header.EncryptionObject != null)
                {
                    // Exact, case-sensitive comparison; the reader has already trimmed trailing
                    // NULs.
                    if (_header.EncryptionObject.ProtectionType == "DRM")
                    {
                        mediaFileInfo.HasDRM = true;
                    }
                }
                if (_header.CodecListObject != null)
                {
                    // Later codecs overwrite earlier ones, so with two audio codecs the second
                    // name wins. Type 2 sets AudioEncoding, type 1 sets VideoEncoding, and other
                    // types are passed over.
                    foreach (var codec in _header.CodecListObject.CodecList)
                    {
                        if (codec.HasAudio())
                        {
                            mediaFileInfo.AudioEncoding = codec.Name;
                        }
                        else if (codec.HasVideo())
                        {
                            mediaFileInfo.VideoEncoding = codec.Name;
                        }
                    }
                }

                // tack on the album art.
                if (_header.ExtendedContentObject != null)
                {
                    mediaFileInfo.EmbeddedImage = _header.ExtendedContentObject.EmbeddedImage;
                }
            }

            return mediaFileInfo;
        }
    }
}
