/*
 * Holds the three regions of a wizard's main panel: primary navigation, secondary navigation and
 * the main content. Each setter raises a notification on every assignment, even for the same
 * value. The wizard view models in this document fill the navigation panels once and replace
 * MainContent whenever the flow control presents a page.
 */
namespace CalneVio.Common.ViewModel
{
    public class EmbeddedWizardMainPanelViewModel : ApplicationContentViewModel
    {

        private ViewModelBase _primaryNavigationPanel;
        /// <summary>
        /// Filled by EmbeddedWizardViewModel; ShellEmbeddedWizardViewModel leaves it null and shows
        /// primary navigation elsewhere.
        /// </summary>
        public ViewModelBase PrimaryNavigationPanel
        {
            get
            {
                return _primaryNavigationPanel;
            }
            set 
            {
                _primaryNavigationPanel = value;
                OnPropertyChanged("PrimaryNavigationPanel");
            }
        }

        private ViewModelBase _secondaryNavigationPanel;
        public ViewModelBase SecondaryNavigationPanel
        {
            get
            {
                return _secondaryNavigationPanel;
            }
            set
            {
                _secondaryNavigationPanel = value;
                OnPropertyChanged("SecondaryNavigationPanel");
            }
        }

        private ViewModelBase _mainContent;
        /// <summary>
        /// Replaced by the flow control's main-content presenter each time a new page is shown.
        /// </summary>
        public ViewModelBase MainContent
        {
            get
            {
                return _mainContent;
            }
            set
            {
                _mainContent = value;
                OnPropertyChanged("MainContent");
            }
        }

    }
}
