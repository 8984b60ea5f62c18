/*
 * Represents one metadata attachment, such as album art, holding raw bytes, a MIME type, a
 * filename, a URL, a description and a numeric picture type. Callers fill it through the set
 * methods. They then query it through getters, or through helpers that test the MIME type against
 * a list and the picture type against named constants. The image check compares against a fixed
 * list of JPEG and PNG MIME types, built once when the type is initialised.
 */
namespace Torrora.Media.Format
{
    #region Using Directives

    using System.Collections.Generic;

    using Torrora.Common.Utilities;
    using Torrora.Media.Music;

    #endregion

    public class MetadataObject : IMetadataObject
    {
        #region Const and Fields

        /// <summary>
        /// Shared by every instance and filled once by InitAlbumArtMimeTypes; IsImage compares
        /// against these three entries.
        /// </summary>
        private static readonly List<string> __albumArtMimeTypes = InitAlbumArtMimeTypes();

        private static List<string> InitAlbumArtMimeTypes()
        {
            var mimeTypeList = new List<string>();

            mimeTypeList.Add("image/jpeg");
            mimeTypeList.Add("image/jpg");
            mimeTypeList.Add("image/png");

            return mimeTypeList;
        }

        public const int PICTURE_TYPE_32x32_FILE_ICON = 1;
        public const int PICTURE_TYPE_A_BRIGHT_COLORED_FISH = 17;
        public const int PICTURE_TYPE_ARTIST = 8;
        public const int PICTURE_TYPE_BAND = 10;
        public const int PICTURE_TYPE_BAND_LOGOTYPE = 19;
        public const int PICTURE_TYPE_COMPOSER = 11;
        public const int PICTURE_TYPE_CONDUCTOR = 9;
        public const int PICTURE_TYPE_COVER_BACK = 4;
        public const int PICTURE_TYPE_COVER_FRONT = 3;
        public const int PICTURE_TYPE_DURING_PERFORMANCE = 15;
        public const int PICTURE_TYPE_DURING_RECORDING = 14;
        public const int PICTURE_TYPE_ILLUSTRATION = 18;
        public const int PICTURE_TYPE_LEAD_ARTIST = 7;
        public const int PICTURE_TYPE_LEAFLET_PAGE = 5;
        public const int PICTURE_TYPE_LYRICIST = 12;
        public const int PICTURE_TYPE_MEDIA = 6;
        public const int PICTURE_TYPE_OTHER = 0;
        public const int PICTURE_TYPE_OTHER_FILE_ICON = 2;
        public const int PICTURE_TYPE_PUBLISHER_LOGOTYPE = 20;
        public const int PICTURE_TYPE_RECORDING_LOCATION = 13;
        public const int PICTURE_TYPE_UNDEFINED = -1;
        public const int PICTURE_TYPE_VIDEO_SCREEN_CAPTURE = 16;

        private byte[] _data;
        private string _description;
        private string _filename;
        private string _mimeType;
        /// <summary>
        /// Starts as PICTURE_TYPE_UNDEFINED (-1), so a new object counts as neither cover art nor
        /// PICTURE_TYPE_OTHER until setPictureType is called.
        /// </summary>
        private int _pictureType = PICTURE_TYPE_UNDEFINED;
        private string _url;

        #endregion

        #region Exposed Properties

        public bool IsImage
        {
            get
            {
                return HasMimeTypeInList(__albumArtMimeTypes);
            }
        }

        public bool IsImageCoverArt
        {
            get
            {
                return (PICTURE_TYPE_COVER_FRONT == this.getPictureType());
            }
        }

        public bool IsImagePossiblyEmbeddedManuallyInITunes
        {
            get
            {
                // True only for PICTURE_TYPE_OTHER (0); the undefined value -1 does not count.
                return (PICTURE_TYPE_OTHER == this.getPictureType());
            }
        }

        #endregion

        #region Exposed Methods 

        /// <summary>
        /// Compares with ordinal rules and ignores case, so "IMAGE/PNG" matches "image/png". With a
        /// null MIME type, only a null entry in the list matches, and an empty list returns false.
        /// </summary>
        public bool HasMimeTypeInList(IEnumerable<string> mimeTypes)
        {
            foreach (var it in mimeTypes)
            {
                if (string.Compare(_mimeType, it, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lets callers pass types inline, e.g. HasMimeTypeInList("image/gif"), by forwarding the
        /// array as an IEnumerable to the overload above.
        /// </summary>
        public bool HasMimeTypeInList(params string[] mimeTypes)
        {
            IEnumerable<string> mimeTypeList = mimeTypes;
            return HasMimeTypeInList(mimeTypeList);
        }

        public byte[] GetRawData()
        {
            // Returns the stored array itself, as getData does. setData also keeps the caller's
            // reference, so later edits to either array show through.
            return this.getData();
        }

        #endregion

        #region IMetadataObject Members

        public string getMIMEType()
        {
            return _mimeType;
        }

        public void setMIMEType(string mimeType)
        {
            _mimeType = mimeType;
        }

        public string getFilename()
        {
            return _filename;
        }

        public void setFilename(string filename)
        {
            _filename = filename;
        }

        public string getURL()
        {
            return _url;
        }

        public void setURL(string url)
        {
            _url = url;
        }

        public int getPictureType()
        {
            return this._pictureType;
        }

        public void setPictureType(int pictureType)
        {
            this._pictureType = pictureType;
        }

        public string getDescription()
        {
            return _description;
        }

        public void setDescription(string description)
        {
            _description = description;
        }

        public byte[] getData()
        {
            return _data;
        }

        public void setData(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Supports only one query, propertyName "PictureType" with value
        /// "PICTURE_TYPE_COVER_FRONT", and answers it the way IsImageCoverArt does.
        /// </summary>
        public bool IsPropertyMatch(string propertyName, object value)
        {
            Validate.ParamNotNullOrEmpty(propertyName, "propertyName");

            if (propertyName != "PictureType")
            {
                // Any other property name is rejected rather than answered with false.
                throw new System.ArgumentOutOfRangeException("propertyName");
            }

            // A null value passes the cast and is then rejected here, while a non-string value
            // makes the cast throw InvalidCastException.
            if ((string)value != "PICTURE_TYPE_COVER_FRONT")
            {
                throw new System.ArgumentOutOfRangeException("value");
            }

            if (PICTURE_TYPE_COVER_FRONT == getPictureType())
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
