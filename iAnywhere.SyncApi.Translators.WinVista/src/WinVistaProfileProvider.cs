namespace iAnywhere.SyncApi.Translators.WinVista
{
    using System;
    using Configuration;

    /// <summary>
    /// Provider class for managing profiles related to WinVista Translator.
    /// </summary>
    public class WinVistaProfileProvider : ProfileProvider
    {
        private WinVistaGeneralProvider _winVistaGeneralProvider;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="profileId">A <see cref="System.Int32"/></param>
        public WinVistaProfileProvider(int profileId) : base(profileId)
        {
            // The general provider takes no profile id, so its settings are shared across profiles
            // rather than tied to this one.
            _winVistaGeneralProvider = new WinVistaGeneralProvider();         
        }

        /// <summary>
        /// Gets the General provider object
        /// </summary>
        public WinVistaGeneralProvider GeneralProvider
        {
            get
            {
                return _winVistaGeneralProvider;
            }
        }
    }
}
