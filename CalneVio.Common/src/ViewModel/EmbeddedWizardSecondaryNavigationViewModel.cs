/*
 * Gives the secondary navigation area access to the same flow control the primary area uses.
 */
namespace CalneVio.Common.ViewModel
{
    public class EmbeddedWizardSecondaryNavigationViewModel : ViewModelBase
    {
        public NavigationFlowControlViewModel NavigationFlowControl { get; private set; }
        
        public EmbeddedWizardSecondaryNavigationViewModel(NavigationFlowControlViewModel navigationFlowControl)
		{
            NavigationFlowControl = navigationFlowControl;
		}
    }
}
