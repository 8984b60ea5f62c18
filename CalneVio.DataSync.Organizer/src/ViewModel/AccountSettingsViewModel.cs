using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Base with no extra UI and no default settings; subclasses override what their account needs.
    /// </summary>
    public class AccountSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// If true, displays the Advanced UI built specifically for this account
        /// </summary>
        public virtual bool HasUI { get { return false; } }

        /// <summary>
        /// Apply the default settings for this account
        /// </summary>
        public virtual void ApplyDefaultSettings(IAdvancedSynchConfiguration config)
        {
        }
    }
}
