/*
 * View model for a first-run wizard page that reads the new device's current OS and bundle
 * versions from the wizard context and offers two commands, update and skip. Each command records
 * the choice on the view model and, when the context is a NewDeviceWizardContext, on the context
 * too, then asks the wizard to go to "Next". If the context is another type, _context is null, the
 * version properties stay null and only the local flag changes.
 */
using System.Windows.Input;
using CalneVio.Services.Device;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Model;

namespace CalneVio.Shell.ViewModel.FirstRunWizard
{
    public class UpdateDeviceSoftwareViewModel : NavigationViewModel
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="wizardWindow"></param>
		public UpdateDeviceSoftwareViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            // The page shows the versions the device has now.
            _context = wizardWindow.Context as NewDeviceWizardContext;
            // Both casts use as, so a context of another type or a NewDevice that is not an
            // IDevice yields null instead of throwing.
            IDevice device = _context != null ? _context.NewDevice as IDevice : null;
            if (device != null)
            {
                OSVersion = device.GallaViaAppsVersion;
                BundleVersion = device.BundleVersion;
            }
            CreateCommands();
        }

        private readonly NewDeviceWizardContext _context;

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
                // The choice is stored before navigation; the wizard's end hands it to the loader.
                UpdateSoftware = true;
                if (_context != null)
                {
                    _context.UpdateDeviceSoftware = true;
                }
                WizardWindow.NavigateToAction("Next");
            }
            );

            // This mirrors the update command with false, so skipping after an earlier update
            // choice overwrites the flag on the shared context.
            SkipUpdateCommand = new CommandBase(arg =>
            {
                UpdateSoftware = false;
                if (_context != null)
                {
                    _context.UpdateDeviceSoftware = false;
                }
                WizardWindow.NavigateToAction("Next");
            }
            );
        }
    }
}
