namespace iAnywhere.SyncApi.Translators.WinVista
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class contains public constant strings required to intereact with this translator
    /// </summary>
    [ComVisible(false)]
    public class Interaction
    {
        /// <summary>
        /// WinVista specific value overrides.
        /// </summary>
        public static string DataSources
        {
            get
            {
                // Returned as a fixed string each time; callers that compare against it depend on
                // this exact spelling.
                return "DataSources";
            }
        }
    }
}
