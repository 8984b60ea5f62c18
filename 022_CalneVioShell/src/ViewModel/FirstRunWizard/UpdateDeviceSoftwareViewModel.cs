using System.Windows.Input;
using CalneVio.Services.Device;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel.FirstRunWizard
{
    /// <summary>
    /// Wizard page that records whether the user chose to update the device software, then moves to
    /// the next page.
    /// </summary>
    public class UpdateDeviceSoftwareViewModel : NavigationViewModel
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="wizardWindow"></param>
		public UpdateDeviceSoftwareViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            CreateCommands();
        }

        public string OSVersion { get; private set; }

        public string BundleVersion { get; private set; }

        public string UpdateDetails { get; private set; }

        public bool UpdateSoftware { get; private set; }

        public ICommand UpdateSoftwareCommand { get; private set; }

        public ICommand SkipUpdateCommand { get; private set; }

        private void CreateCommands()
        {
            UpdateSoftwareCommand = new CommandBase(arg =>
            {
                // The choice is stored before navigation so the next page can read UpdateSoftware.
                UpdateSoftware = true;
                WizardWindow.NavigateToAction("Next");
            }
            );

            SkipUpdateCommand = new CommandBase(arg =>
            {
                UpdateSoftware = false;
                // Skipping stores false and still goes to the next page.
                WizardWindow.NavigateToAction("Next");
            }
            );
        }
    }
}
