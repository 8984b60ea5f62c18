/*
 * Holds integer codes for application types and field types, plus one double constant, all as
 * compile-time constants with no behavior.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// ComVisible(false) keeps this class out of COM type exports.
    /// </summary>
    [ComVisible(false)]
    public  class GoogleConst
    {
        // application section
        public const int APP_TYPE_CONTACT       = 1;
        public const int APP_TYPE_APPOINTMENT   = 2;
        public const int APP_TYPE_TODO          = 3;
        public const int APP_TYPE_MAIL          = 20;
        public const int APP_TYPE_NOTEPAD       = 23;

        /// <summary>
        /// The value -1 lies outside the 1 to 9 range used by the field type codes below.
        /// </summary>
        public const int NotUsed			  = -1;
        public const int FixedPtFld			  = 1;
        public const int FloatPtFld			  = 2;
        public const int BoolFld			  = 3;
        public const int StringFld			  = 4;
        public const int DateFld			  = 5;
        public const int TimeFld			  = 6;
        public const int DateTimeFld		  = 7;
        public const int TimeSpanFld		  = 8;
        public const int BinaryFld			  = 9;
        
        /// <summary>
        /// This value is near, but below, double.MaxValue (about 1.797E+308).
        /// </summary>
        public const double NoDate = 1.7E+308;
    }
}
