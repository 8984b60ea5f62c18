/*
 * COM-exposed callback that answers preference validation queries with 1 for valid and 0 for
 * invalid. It range-checks two logging settings and accepts any other path or XML fragment.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(NorriRix.PreferencesValidation))]
    public class PreferencesValidationCallback : NorriRix.PreferencesValidation,
                                                 NorriRix.IRPreferencesValidation
    {
        public int IsValidValue(string xPath, object value)
        {
            // might be validated here or in the sync engine
            if (xPath == "/Preferences/Logging/NumberOfDaysToSave")
            {
                // The allowed range is 0 to 365 inclusive. The (int) unbox throws
                // InvalidCastException unless value is a boxed int, for example a long or a
                // string.
                if (((int)value < 0) || ((int)value > 365))
                {
                    return 0;
                }
            }

            // might be validated here or in the sync engine
            if (xPath == "/Preferences/Logging/LogLevel")
            {
                // The allowed range is 0 to 4 inclusive, so 4 passes and 5 returns 0.
                if (((int)value < 0) || ((int)value > 4))
                {
                    return 0;
                }
            }

            return 1; // true;
        }

        /// <summary>
        /// Every fragment is accepted, and its content is not examined.
        /// </summary>
        public int IsValidXml(string xmlFragment)
        {
            return 1; // true;
        }
    }
}
