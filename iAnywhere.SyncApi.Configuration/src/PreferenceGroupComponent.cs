using System.Linq;

namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Abstract base class defining preference group behaviors.
    /// 
    /// Base class for a class that is the data provider for a WPF View object. The base contains all the data provider functions
    /// and the child class contains the actual data. PreferenceGroupComponent is part of a hierarchy of objects that provide the 
    /// data and functions that service the UI through data Bindings and for UI triggered actions.
    /// 
    /// A PreferenceGroupComponent is associated with a Preference Group. Some functions of the PreferenceGroupComponent
    /// are to initialize the preference group with data from the configuration database, to supply that data to the UI
    /// through data bindings or for queries, and to write the data back to the database in the case of a save request from the UI.
    /// 
    /// The object plays the role of the Model in the WPF MVC/MVVM design pattern.
    /// </summary>
    public abstract class PreferenceGroupComponent
    {
        /// <summary>
        /// Retrieve the data provider that stores the actual data.
        /// </summary>
        public abstract object GetDataProvider();

        /// <summary>
        /// Save data from the UI or query.
        /// </summary>
        public abstract void SavePreferenceGroup();

        /// <summary>
        /// Default Class Constructor.
        /// </summary>
        public PreferenceGroupComponent() { }


        /// <summary>
        /// Decide if this is a nonmodal component.
        /// </summary>
        public virtual bool IsInteraction()
        {
            // Plain groups report false; only a wrapper that sends a result back to the sync
            // runtime answers true, so callers can tell interactive groups from ordinary ones.
            return false;
        }

        /// <summary>
        /// Cancel pending changes.
        /// </summary>
        public virtual void CancelPreferenceGroupChanges()
        {
        }
        
        /// <summary>
        /// Virtual initialization function.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Virtual Initialization Function.
        /// </summary>
        public virtual void Initialize(int profileId, int contractId, int AppId)
        {
        }
    }
}
