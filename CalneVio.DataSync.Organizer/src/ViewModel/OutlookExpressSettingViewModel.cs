using System.Windows;

using CalneVio.Common;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// OutlookExpress setting view model.
    /// </summary>
    internal class OutlookExpressSettingViewModel : TranslatorSettingViewModel
    {
        /// <summary>
        /// Initializes a new OutlookExpressSettingViewModel object.
        /// </summary>
        /// <param name="endpoint">The translator endpoint this object is for.</param>
        /// <param name="category">The PIM category this object is for.</param>
        internal OutlookExpressSettingViewModel(Endpoint endpoint, PiCategory category)
        {
            // Fields are set straight from the constructor arguments, and Initialize is never
            // called here, so IsInitialized stays false.
            _endpoint = endpoint;
            _component = category;
            // Stays false, so callers treat this endpoint as having no settings of its own to
            // show.
            IsValid = false;
            // Both commands do nothing, so Apply and Cancel are harmless for this endpoint.
            ApplyCommand = new CommandBase(delegate(object arg) { });
            CancelCommand = new CommandBase(delegate(object arg) { });
        }
    }
}
