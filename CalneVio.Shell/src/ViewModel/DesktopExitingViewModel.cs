using CalneVio.Common.ViewModel;
using CalneVio.Shell.Properties;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Defines the ViewModel for the Desktop Software Exiting View.
    /// </summary>
    internal class DesktopExitingViewModel : DesktopDialogViewModel
    {

        #region Constructors

        public DesktopExitingViewModel()
        {
            Title = Language.ProductName;
            // Adds an ellipsis after the localized message, shown with a wait spinner while the
            // application exits.
            MessageText = string.Format("{0}...", Language.ExitingDesktopSoftwareMessage); 
            ShowWaitSpinner = true;
            IsBannerStyle = false;
        }
        #endregion

        /// <summary>
        /// Close down this window.  This is public so that the window can
        /// attempt to call it back.
        /// </summary>
        public void CloseView()
        {
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(this, null);
            }
        }
    }
}
