/*
 * Gives the primary navigation area access to the wizard's shared flow control, and whether a
 * background is drawn.
 */
namespace CalneVio.Common.ViewModel
{
    public class EmbeddedWizardPrimaryNavigationViewModel : ViewModelBase
    {
        public NavigationFlowControlViewModel NavigationFlowControl { get; private set; }

        /// <summary>
        /// Can be set only inside this assembly and raises no notification, so it must be set
        /// before the view binds.
        /// </summary>
        public bool BackgroundEnabled { get; internal set; }

        public EmbeddedWizardPrimaryNavigationViewModel(NavigationFlowControlViewModel navigationFlowControl)
        {
            NavigationFlowControl = navigationFlowControl;
        }
    }
}
