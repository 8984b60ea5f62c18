/*
 * Base class for the shell's main frame. It exposes header, application wireframe, side, footer
 * and bottom regions, plus a dialog list and a tip collection. Every region setter is protected,
 * so only derived classes decide what fills a region, and each assignment raises a change
 * notification even when the value is the same. Derived classes such as
 * ShellEmbeddedWizardViewModel fill regions in their constructors; the base constructor leaves
 * every region and the dialog list null.
 */
using System.Collections.ObjectModel;

using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Base class for all main wireframe content.
    /// </summary>
    public abstract class MainWireframeContentViewModel : ViewModelBase
    {
        private ViewModelBase _headerContent;
		public ViewModelBase HeaderContent 
		{ 
			get
			{
                return _headerContent;
			}
            protected set
            {
                _headerContent = value;
                OnPropertyChanged("HeaderContent");
            }
		}

        private ApplicationWireframeContentViewModel _applicationWireframeContent;
        /// <summary>
        /// ShellEmbeddedWizardViewModel places its ApplicationLayoutViewModel here, which then
        /// holds the wizard's main panel and left content.
        /// </summary>
        public ApplicationWireframeContentViewModel ApplicationWireframeContent 
        {
            get
            {
                return _applicationWireframeContent;
            }
            protected set
            {
                _applicationWireframeContent = value;
                OnPropertyChanged("ApplicationWireframeContent");
            }
        }

        private ViewModelBase _sideContent;
        public ViewModelBase SideContent 
        {
            get
            {
                return _sideContent;
            }
            protected set
            {
                _sideContent = value;
                OnPropertyChanged("SideContent");                
            }
        }

        private ViewModelBase _footerContent;
        public ViewModelBase FooterContent 
        {
            get
            {
                return _footerContent;
            }
            protected set
            {
                _footerContent = value;
                OnPropertyChanged("FooterContent");                                
            }
        }

        private ViewModelBase _bottomContent;
        /// <summary>
        /// ShellEmbeddedWizardViewModel puts its primary navigation here, outside the application
        /// layout.
        /// </summary>
        public ViewModelBase BottomContent 
        {
            get
            {
                return _bottomContent;
            }
            protected set
            {
                _bottomContent = value;
                OnPropertyChanged("BottomContent");                                                
            }
        }

        private ObservableCollection<EmbeddedContentViewModel> _dialogCollection;
        /// <summary>
        /// Gets the collection of all dialogs used by the shell.
        /// </summary>
        /// <value>All the dialogs in the shell collection.</value>
        public ObservableCollection<EmbeddedContentViewModel> DialogCollection
        {
            get 
            {
                return _dialogCollection;
            }
            // The list starts null, so a derived class has to assign one before any dialog can be
            // added.
            protected set
            {
                _dialogCollection = value;
                OnPropertyChanged("DialogCollection");
            }
        }

        /// <summary>
        /// Read-only and created at field initialization, so it is never null and never replaced.
        /// </summary>
        public TipCollectionViewModel TipCollection                
        {
            get 
            { 
                return _tipCollection; 
            }            
        }
        
        private TipCollectionViewModel _tipCollection = new TipCollectionViewModel();

        /// <summary>
        /// Constructor for the MainWireframeContentViewModel base class.
        /// </summary>
        protected MainWireframeContentViewModel(): base()
        { 
        }
    }
}
