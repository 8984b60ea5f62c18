using NorriRix;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Provides the top level reference to all SyncAPI classes.
    /// </summary>
    /// <remarks>
    /// The SyncAPI class is used to reference the singleton instance of each of the main SyncAPI classes: 
    /// <see cref="iAnywhere.SyncApi.ActiveProfile"/>, 
    /// <see cref="iAnywhere.SyncApi.Error"/>, 
    /// <see cref="iAnywhere.SyncApi.GlobalProvider"/>,
    /// <see cref="iAnywhere.SyncApi.Manager"/> and 
    /// <see cref="iAnywhere.SyncApi.SyncEvents"/>. This class and these properties are the entry points to the SyncAPI functionality.
    /// </remarks>
    public sealed class SyncAPI
    {
        #region Methods

        /// <summary>
        /// Never used by the static properties below; it only keeps a single instance in place
        /// behind the private constructor.
        /// </summary>
        private static readonly SyncAPI _syncAPISingletonInstance = new SyncAPI();

        /// <summary>
        /// Creates the SyncAPI object singleton.
        /// </summary>
        /// <remarks>
        /// The default constructor is hidden. To obtain a handle to the SyncAPI singleton instance, use the 
        /// properties provided in this object. Reference the active sync profile instance using the 
        /// <c>SyncAPI.ActiveProfile</c> property. Reference the error handler instance using the
        /// <c>SyncAPI.Error</c> property. Use the <c>SyncAPI.GlobalProvider
        /// </c> property to reference the global provider instance. Reference the sync engine instance using 
        /// the <c>SyncAPI.Manager</c> property. Reference the sync events instance using 
        /// the <c>SyncAPI.SyncEvents</c> property.
        /// </remarks>
        private SyncAPI()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Provides the ActiveProfile object singleton via ActiveProfile.ActiveProfileInstance.
        /// </summary>
        public static ActiveProfile ActiveProfile
        {
            // Each property hands back the class's own singleton, so SyncAPI.ActiveProfile and
            // ActiveProfile.ActiveProfileInstance are the same object.
            get { return ActiveProfile.ActiveProfileInstance; }
        }

        /// <summary>
        /// Provides the Error object singleton via Error.ErrorInstance.
        /// </summary>
        public static Error Error
        {
            // Forwards to Error.ErrorInstance; this class holds no state of its own.
            get { return Error.ErrorInstance; }
        }

        /// <summary>
        /// Provides the GlobalProvider object singleton via GlobalProvider.GlobalProviderInstance.
        /// </summary>
        /// <remarks>
        /// The GlobalProvider object provides a landing pad to access UI information from the registry,
        /// device serial number, device CEID, device model and device model number.
        /// Additionally, the default language can be set in the GlobalProvider object.
        /// The SyncEvents must be invoked first to set the registry keys before the 
        /// SyncEvents object can be accessed from the user interface. On the UI side, it is a best practice to 
        /// open the registry, at startup, for the primary keys when SyncAPI started and read the registry 
        /// values before exiting the application. See also 
        /// constant registry key definitions that are listed in the enum RegistryKeys.
        /// </remarks>
        public static GlobalProvider GlobalProvider
        {
            // Forwards to GlobalProvider.GlobalProviderInstance on every get, with no caching
            // here.
            get { return GlobalProvider.GlobalProviderInstance; }
        }

        /// <summary>
        /// Provides the Manager object singleton via Manager.ManagerInstance.
        /// </summary>
        public static Manager Manager
        {
            // Manager is the same instance whose _cancelRequested and SyncInProgress
            // RaiseEndSyncEvent resets.
            get { return Manager.ManagerInstance; }
        }

        /// <summary>
        /// Provides the SyncEvents object singleton via SyncEvents.SyncEventsInstance.
        /// </summary>
        public static SyncEvents SyncEvents
        {
            // Subscribers must attach to this instance, since the engine raises events only on
            // SyncEvents.SyncEventsInstance.
            get { return SyncEvents.SyncEventsInstance; }
        }
        #endregion
    }
}
