/*
 * Builds a wizard that fills the whole shell frame. An ApplicationLayoutViewModel becomes the
 * shell's application wireframe and holds the wizard's main panel, and one flow control drives the
 * pages. The flow control's side content goes into the layout's left region, and page content into
 * the main panel. Primary navigation is placed in the shell's bottom region with its background
 * enabled, so it stays outside the layout. The main panel holds only the secondary navigation.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.ViewModel
{
    public class ShellEmbeddedWizardViewModel : MainWireframeContentViewModel
    {
        protected ApplicationLayoutViewModel ApplicationLayout { get; private set; }
        protected NavigationFlowControlViewModel NavigationFlowControl { get; private set; }
        protected EmbeddedWizardMainPanelViewModel MainPanel { get; private set; }

        protected EmbeddedWizardPrimaryNavigationViewModel PrimaryNavigation { get; set; }
        protected EmbeddedWizardSecondaryNavigationViewModel SecondaryNavigation { get; set; }


        public ShellEmbeddedWizardViewModel()
        {
            // Created and given to the shell before any content is placed, so the presenters
            // always have a layout to write into.
            ApplicationLayout = new ApplicationLayoutViewModel { };
            ApplicationWireframeContent = ApplicationLayout;

            MainPanel = new EmbeddedWizardMainPanelViewModel { };

            ApplicationLayout.SetApplicationContent(MainPanel);

            NavigationFlowControlViewModel.SideContentPresenter sideContentPresenter = (sideContent) =>
                {
                    // SetLeftContent clears before assigning, so presenting the same side content
                    // again still changes the property.
                    ApplicationLayout.SetLeftContent(sideContent);
                };

            NavigationFlowControlViewModel.MainContentPresenter mainContentPresenter = (mainContent) =>
                {
                    MainPanel.MainContent = mainContent;
                };

            NavigationFlowControl = new NavigationFlowControlViewModel(sideContentPresenter, mainContentPresenter);

            PrimaryNavigation = new EmbeddedWizardPrimaryNavigationViewModel(NavigationFlowControl);
            SecondaryNavigation = new EmbeddedWizardSecondaryNavigationViewModel(NavigationFlowControl);

            // Set before the model is handed to BottomContent; the property raises no
            // notification, so a later change would not reach the view.
            PrimaryNavigation.BackgroundEnabled = true;

            // sets the primary navigation as the bottom content that always shows in the shell
            BottomContent = PrimaryNavigation;
 
            // sets the secondary navigation in the main panel
            MainPanel.SecondaryNavigationPanel = SecondaryNavigation;
        }
    }
}
