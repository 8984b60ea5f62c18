/*
 * Maps installer languages to numeric codes in two ways: once by short language code and once by
 * English language name.
 */
namespace CalneVio.Common.Constants
{
    public static class LanguageCodes
    {
        /// <summary>
        /// Regional variants use an underscore in place of a hyphen, as in pt_br and zh_cn.
        /// </summary>
        public enum InstallerLanguagePath
        {
            cs = 1029,
            en = 1033,
            ar = 1025,
            de = 1031,
            el = 1032,
            he = 1037,
            es = 1034,
            fr = 1036,
            hu = 1038,
            id = 1057,
            it = 1040,
            ja = 1041,
            ko = 1042,
            nl = 1043,
            pl = 1045,
            pt = 2070,
            pt_br = 1046,
            ru = 1049,
            tr = 1055,
            zh_cn = 2052,
            zh_tw = 1028
        }

        /// <summary>
        /// English has no member here, and Portuguese_PTB and Brazil share 1046, so turning 1046
        /// back into a name yields only one of them.
        /// </summary>
        public enum InstallerLanguageCodes
        {
            Arabic = 1025,
            Czech = 1029,
            German = 1031,
            Greek = 1032,
            Hebrew = 1037,
            Spanish = 1034,
            French = 1036,
            Hungarian = 1038,
            Indonesian = 1057,
            Italian = 1040,
            Japanese = 1041,
            Korean = 1042,
            Dutch = 1043,
            Polish = 1045,
            Portuguese = 2070,
            Portuguese_PTB = 1046,
            Brazil = 1046,
            Russian = 1049,
            Turkish = 1055,
            Chinese_PRC = 2052,
            Chinese_TW = 1028

        }
    }
}
