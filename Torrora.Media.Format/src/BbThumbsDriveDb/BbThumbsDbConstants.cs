/*
 * Magic numbers, versions and sizes for the key and data files; 13 is KeyFile's header (4+1+4+4
 * bytes) and 12 is one id plus its offset.
 */
namespace Torrora.Media.Format.BbThumbsDriveDb
{
    public static class BbThumbsDbConstants
    {
        public static byte VersionKeyfile = 1;
        public static byte VersionDatfile = 2;
        public static int MagicKeyfile = 134619145;
        public static int MagicDatfile = 570826761;
        public static long Verified = -9223372036854775808;
        public static int HeaderSize = 13;
        public static int RecordSize = 12;
    }
}
