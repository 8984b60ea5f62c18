/*
 * Gives content regions of the application layout a setter method each, and each method assigns
 * null before the new value, so setting the same instance again still changes the property twice
 * instead of leaving it untouched.
 */
namespace CalneVio.Common.ViewModel
{
    public class ApplicationLayoutViewModel : ApplicationWireframeContentViewModel
    {
        public void SetTopLeftContent(ViewModelBase content)
        {
            TopLeftContent = null;
            TopLeftContent = content;
        }

        public void SetTopMainContent(ViewModelBase content)
        {
            TopMainContent = null;
            TopMainContent = content;
        }

        public void SetLeftContent(ViewModelBase content)
        {
            LeftContent = null;
            LeftContent = content;
        }

        public void SetFooterContent(ViewModelBase content)
        {
            FooterContent = null;
            FooterContent = content;
        }

        public void SetApplicationContent(ApplicationContentViewModel content)
        {
            ApplicationContent = null;
            ApplicationContent = content;
        }
    }
}
