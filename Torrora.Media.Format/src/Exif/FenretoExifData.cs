/*
 * Holds an image's model string as given, possibly null, and a flag set only when the make exactly
 * and case-sensitively matches the single literal in the switch; a null make leaves the flag
 * false.
 */
namespace Torrora.Media.Format.Exif
{
    public class FenretoExifData
    {
        private readonly bool _isTorroraCameraItem;
        private readonly string _gallaviaModel;

        public FenretoExifData(string equipMake, string equipModel)
        {
            _isTorroraCameraItem = false;
            _gallaviaModel = equipModel;
            if (equipMake != null)
            {
                switch (equipMake)
                {
                    case "Research In Motion":
                        _isTorroraCameraItem = true;
                        break;
                }
            }
        }

        public string GallaviaModel
        {
            get { return _gallaviaModel; }
        }

        public bool IsTorroraCameraItem
        {
            get { return _isTorroraCameraItem; }
        }
    }
}
