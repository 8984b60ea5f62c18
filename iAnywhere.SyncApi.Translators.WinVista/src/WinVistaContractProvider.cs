namespace iAnywhere.SyncApi.Translators.WinVista
{
    using System;
    using iAnywhere.SyncApi;

    using iAnywhere.SyncApi.Configuration;

    /// <summary>
    /// Provider class for managing contracts related to WinVista Translator.
    /// </summary>
    public class WinVistaContractProvider : ContractProvider
    {
        /// <summary>
        /// Created once per contract provider and tied to the profile id passed in, so it always
        /// refers to the same profile as the contract.
        /// </summary>
        private WinVistaProfileProvider _winVistaProfileProvider;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="profileId">A <see cref="System.Int32"/></param>
        /// <param name="contractId">A <see cref="System.Int32"/></param>
        public WinVistaContractProvider(int profileId, int contractId)
            : base(profileId, contractId)
        {
            // Each contract provider builds its own profile provider, which in turn builds its own
            // general provider.
            _winVistaProfileProvider = new WinVistaProfileProvider(profileId);          
        }

        /// <summary>
        /// Gets the profile provider object
        /// </summary>
        public WinVistaProfileProvider ProfileProvider
        {
            get
            {
                return _winVistaProfileProvider;
            }
        }
    }
}
