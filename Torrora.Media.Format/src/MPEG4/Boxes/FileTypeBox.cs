/*
 * Carries the brand strings of a file type box. The constructor passes only size and type to Box,
 * so all three brands start null until someone assigns them.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class FileTypeBox : Box
    {
        private string _majorBrand;
        private string _minorBrand;
        /// <summary>
        /// Brand values are kept as one string, not a list, so any combining of several brands
        /// happens wherever this is set.
        /// </summary>
        private string _compatibleBrands;

        public FileTypeBox(int size, int type)
            : base(size, type)
        {

        }

        public string MajorBrand
        {
            get { return _majorBrand; }
            set { _majorBrand = value; }
        }

        public string MinorBrand
        {
            get { return _minorBrand; }
            set { _minorBrand = value; }
        }

        public string CompatibleBrands
        {
            get { return _compatibleBrands; }
            set { _compatibleBrands = value; }
        }
    }
}
