namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// The Empty Contract Provider is an implementation of the Contract Provider.
    /// It is for users who do not require any type of backing storage for contracts.
    /// </summary>
    public class EmptyContractProvider : ContractProvider
    {
        /// <summary>
        /// Passes the owning profile provider and both identifiers to the base type unchanged; this
        /// class keeps no state of its own.
        /// </summary>
        public EmptyContractProvider( ProfileProvider profileProvider, int profileId, int contractId )
            : base( profileProvider, profileId, contractId )
        {
        }
    }
}
