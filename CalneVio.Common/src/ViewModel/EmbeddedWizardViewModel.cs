/*
 * Builds a wizard inside a wireframe. A main panel holds both navigation panels and the current
 * page, and a single flow control drives all of it. The flow control gets two presenter callbacks:
 * side content goes to the wireframe's LeftContent and page content to the panel's MainContent.
 * Primary and secondary navigation share that one flow control, so either can move the same
 * wizard.
 */
using CalneVio.Common.Dialogs;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.ViewModel
{
    public class EmbeddedWizardViewModel : ApplicationWireframeContentViewModel
    {
        protected NavigationFlowControlViewModel NavigationFlowControl { get; private set; }
        protected EmbeddedWizardMainPanelViewModel MainPanel { get; private set; }

        protected EmbeddedWizardPrimaryNavigationViewModel PrimaryNavigation { get; set; }
        protected EmbeddedWizardSecondaryNavigationViewModel SecondaryNavigation { get; set; }

        public EmbeddedWizardViewModel() 
        {
            // Created before the presenters and the flow control, so the main presenter has a
            // panel to write to whenever it is called.
            MainPanel = new EmbeddedWizardMainPanelViewModel { };

            // Writes straight to LeftContent, without the null-first step that
            // ApplicationLayoutViewModel uses.
            NavigationFlowControlViewModel.SideContentPresenter sideContentPresenter = (sideContent) =>
                {
                    LeftContent = sideContent;
                };

            NavigationFlowControlViewModel.MainContentPresenter mainContentPresenter = (mainContent) =>
                {
                    MainPanel.MainContent = mainContent;
                };

            NavigationFlowControl = new NavigationFlowControlViewModel(sideContentPresenter, mainContentPresenter);

            // Both navigation models take the same instance, so their actions act on one shared
            // wizard state.
            PrimaryNavigation = new EmbeddedWizardPrimaryNavigationViewModel(NavigationFlowControl);
            SecondaryNavigation = new EmbeddedWizardSecondaryNavigationViewModel(NavigationFlowControl);

            // sets the primary navigation in the main panel
            MainPanel.PrimaryNavigationPanel = PrimaryNavigation;

            // sets the secondary navigation in the main panel
            MainPanel.SecondaryNavigationPanel = SecondaryNavigation;

            // sets the main panel as the center of the UI
            ApplicationContent = MainPanel;
        }
    }
}
