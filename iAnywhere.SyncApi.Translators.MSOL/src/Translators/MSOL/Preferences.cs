using System.Runtime.InteropServices;
namespace iAnywhere.SyncApi.Translators.MSOL
{
    /// <summary>
    /// Preferences associated with the MSOL translator.
    /// </summary>
    [ComVisible(false)]
    public class Preferences
    {
        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        public Preferences()
        {
        }
    }
}
