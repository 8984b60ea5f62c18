using System.Linq;

namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Abstract base class for decorator interaction classes.
    /// 
    /// The PreferenceGroupDecorator is derived from the PreferenceGroupComponent and acts as a base class for 
    /// data providers for interaction types of Preference Groups.To implement this functionality, the decorator
    /// contains the data provider for a general data preference view. The individual data values are stored in this data 
    /// provider object. The decorated object implements SavePreferenceGroup and CancelPreferenceGroupChanges to cause 
    /// the interaction thread blocking object in SyncEvents to unblock. There is no "standard" hook to do this in 
    /// PreferenceGroupComponent. For this reason, we need special decorator interfaces for each type of interaction.
    /// In this manner, the data provider for interaction types of Preference Groups may inherit from the interaction decorator 
    /// instead of the PreferenceGroupComponent and we can send back results for return to SyncRuntime.
    /// </summary>
    public abstract class PreferenceGroupDecorator : PreferenceGroupComponent
    {
        /// <summary>
        /// The wrapped group that every call is forwarded to. It is not set here, so a derived
        /// class must assign it before any member runs, or the forwarding calls throw on null.
        /// </summary>
        protected PreferenceGroupComponent _component;

        /// <summary>
        /// Leaves the wrapped group unset; assigning it is the derived class's job.
        /// </summary>
        public PreferenceGroupDecorator()
        {
        }

        /// <summary>
        /// Virtual initialization function.
        /// </summary>
        public override void Initialize()
        {
            _component.Initialize();
        }

        /// <summary>
        /// Forward initialization with profile, contract and app ids to component.
        /// </summary>
        public override void Initialize(int profileId, int contractId, int AppId)
        {
            _component.Initialize(profileId, contractId, AppId);
        }


        /// <summary>
        /// Decide if this is a nonmodal component.
        /// </summary>
        public override bool IsInteraction()
        {
            // Asks the wrapped group unless a derived class overrides this, as the interaction
            // wrapper does.
            return _component.IsInteraction();
        }

        /// <summary>
        /// Call component data provider.
        /// </summary>
	    public override object GetDataProvider()
        {
            // The wrapped group's data provider is returned unchanged, so views bind to the inner
            // group's data.
            return _component.GetDataProvider();
        }

        /// <summary>
        /// Forward call to component.
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // Forwarding alone reports nothing back to the runtime; a subclass must add that step.
            _component.SavePreferenceGroup();
        }

        /// <summary>
        /// Forward call to component.
        /// </summary>
        public override void CancelPreferenceGroupChanges()
        {
            _component.CancelPreferenceGroupChanges();
        }
    }
}
